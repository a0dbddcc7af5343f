/*
 * Supplies the setup tool's fixed option table plus a required choice among install, uninstall and
 * uninstall-all, and exposes each option as a typed property. The table and group are static, so
 * every instance parses into the same option objects. On runtimes older than version 4 the static
 * constructor drops the last table entry, and the Version property returns an empty string instead
 * of looking it up. When the language option is parsed, FoundOption switches Strings to that
 * language at once, so error messages raised later in the same parse use it.
 */
namespace iAnywhere.VSPackage.SQLAnywhere {
    using System;

    internal sealed class SetupCommandLineParser : CommandLineParser {
        // command line options
        static CmdLineOption[] s_CmdLineOptions =  {
            new CmdLineOption ("help", "?", CmdLineOptionType.Bool, false, false, false, "/help", "OptUsageHelp"),
            new CmdLineOption ("install", "i", CmdLineOptionType.Bool, false, false, false, "/install", "OptUsageInstall"),
            new CmdLineOption ("language", "lang", CmdLineOptionType.String, false, "", false, "/language <lang>", "OptUsageLang"),
            new CmdLineOption ("log", "log",  CmdLineOptionType.String, false, "", false, "/log <file>", "OptUsageLog"),
            new CmdLineOption ("ncvs", "ncvs", CmdLineOptionType.Bool, false, false, true, "", ""),
            new CmdLineOption ("nsvs", "nsvs", CmdLineOptionType.Bool, false, false, true, "", ""),
            new CmdLineOption ("rootsuffix", "r", CmdLineOptionType.String, false, "", true, "", ""),
            new CmdLineOption ("salocation", "sal", CmdLineOptionType.String, false, "", false, "/sal <sa location>", "OptUsageSaLocation"),
            new CmdLineOption ("silent", "s", CmdLineOptionType.Bool, false, false, false, "/silent", "OptUsageSilent"),
            new CmdLineOption ("ulonly", "ulonly", CmdLineOptionType.Bool, false, false, true, "", ""),
            new CmdLineOption ("uninstall", "u", CmdLineOptionType.Bool, false, false, false, "/uninstall", "OptUsageUninstall"),
            new CmdLineOption ("uninstallall", "ua", CmdLineOptionType.Bool, false, false, false, "/uninstallall", "OptUsageUninstallAll"),
            new CmdLineOption ("version", "v", CmdLineOptionType.String, false, "", false, "/version <ver>", "OptUsageVersion"),
        };

        // exclusive option group which means only one option in this group can be specified in command line
        static CmdLineOptExclusiveGroup[] s_exclusiveOptGroups = {
            new CmdLineOptExclusiveGroup(s_CmdLineOptions, true, new string[] { "i", "u", "ua" })
        };

        /// <summary>
        /// Static field initializers run before this body, so the exclusive group was already built
        /// from the full table; only the last entry, version, is removed, so that entry must stay
        /// last.
        /// </summary>
        static SetupCommandLineParser() {
            if (Environment.Version.Major < 4) {
                CmdLineOption[] newOptions = new CmdLineOption[s_CmdLineOptions.Length - 1];
                for (int i = 0; i < newOptions.Length; i++) {
                    newOptions[i] = s_CmdLineOptions[i];
                }
                s_CmdLineOptions = newOptions;
            }
        }

        public SetupCommandLineParser()
                : base(s_CmdLineOptions, s_exclusiveOptGroups) {
        }

        /// <summary>
        /// Runs inside Parse as soon as an option and its arguments are read; only the language
        /// option is acted on, matched here through its long name.
        /// </summary>
        protected override void FoundOption(CmdLineOption opt) {
            // after parsing "-language" option, switch to the expected language
            if (String.Compare(opt.LongName, "language", true) == 0 || String.Compare(opt.ShortName, "language", true) == 0) {
                Strings.Language = Language;
            }
        }

        // specific properties
        public bool Help {
            get {
                // Each property looks its option up by long name through the base indexer and
                // casts it; Bool options start false and String options start empty, so options
                // not given on the command line read as those defaults.
                return (bool) this["help"];
            }
        }
        public bool Install {
            get {
                return (bool) this["install"];
            }
        }
        public string Language {
            get {
                return (string) this["language"];
            }
        }
        public string LogFile {
            get {
                return (string) this["log"];
            }
        }
        public bool NotCheckVSRunningInstance {
            get {
                return (bool) this["ncvs"];
            }
        }
        public string RootSuffix {
            get {
                return (string) this["rootsuffix"];
            }
        }
        public bool Silent {
            get {
                return (bool) this["silent"];
            }
        }
        public bool NotSetupVisualStudio {
            get {
                return (bool) this["nsvs"];
            }
        }
        public bool ULOnly {
            get {
                return (bool) this["ulonly"];
            }
        }
        public bool Uninstall {
            get {
                return (bool) this["uninstall"];
            }
        }
        public bool UninstallAll {
            get {
                return (bool) this["uninstallall"];
            }
        }
        public string SALocation {
            get {
                return (string) this["salocation"];
            }
        }
        public string Version {
            get {
                // On older runtimes the version entry is gone and the indexer would throw
                // ArgumentException, hence the early empty string.
                if (Environment.Version.Major < 4) {
                    return "";
                }
                return (string) this["version"];
            }
        }
    }
}
