namespace iAnywhere.VSPackage.SQLAnywhere {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using Microsoft.Win32;
    using iAnywhere.VSIntegration.SQLAnywhere;

    // the setup utility's entry point
    internal sealed class Setup {
        // the IDE versions this package can be set up for
        static VisualStudioVersion[] s_versions = {
            new VisualStudioVersion("2005", "VisualStudio.DTE.8.0", @"SOFTWARE\Microsoft\VisualStudio\8.0", @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\8.0", @"SOFTWARE\Microsoft\VisualStudio\8.0", @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\8.0", true, true, false, false, false),
            new VisualStudioVersion("2008", "VisualStudio.DTE.9.0", @"SOFTWARE\Microsoft\VisualStudio\9.0", @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\9.0", @"SOFTWARE\Microsoft\VisualStudio\9.0", @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\9.0", true, true, true, false, false),
            new VisualStudioVersion("2010", "VisualStudio.DTE.10.0", @"SOFTWARE\Microsoft\VisualStudio\10.0", @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\10.0", @"SOFTWARE\Microsoft\VisualStudio\10.0", @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\10.0", true, true, true, false, true),
        };

        /// <summary>
        /// Main sets these before Run, and Print reads both; s_logFile.Length needs a non-null
        /// value.
        /// </summary>
        static bool s_silent;
        static string s_logFile;

        public static int Main(string[] args) {
            SetupCommandLineParser parser = new SetupCommandLineParser();
            bool parsed = parser.Parse(args, null);
            if (!parser.Silent) {
                HelpInfo.DisplayCopyright();
            }

            // A help request wins over a parse error. With help asked for and a bad option, parsed
            // is false but Help is true, so only the help is shown and 0 is returned.
            if (!parsed && !parser.Help) {
                Console.WriteLine(Strings.GetString(Strings.Err) + " " + parser.Error);
                Console.WriteLine("");
                HelpInfo.DisplayHelpInfo(parser);
                return 1;
            }
            if (parser.Help) {
                HelpInfo.DisplayHelpInfo(parser);
                return 0;
            }
            s_silent = parser.Silent;
            s_logFile = parser.LogFile;
            if (Run(parser)) {
                Print(Strings.GetString(Strings.MiscSucceeded));
                return 0;
            }
            Print(Strings.GetString(Strings.MiscFailed));
            return 1;
        }

        // install, uninstall or uninstall-all
        static bool Run(SetupCommandLineParser parser) {
            // Any running devenv process cancels the run unless this check is turned off.
            if (!parser.NotCheckVSRunningInstance && Process.GetProcessesByName("devenv").Length > 0) {
                Print(Strings.GetString(Strings.MiscFoundVSInstance));
                Print(Strings.GetString(Strings.MiscCancelled));
                return false;
            }

            string location = parser.SALocation;
            // With no location given, an install reads Location from a key ending in the
            // assembly's major.minor, trying the current user first and then the local machine.
            // Version 12.0.1 gives a key ending in 12.0.
            if (parser.Install && location.Length == 0) {
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                string productKey = @"SOFTWARE\Sybase\SQL Anywhere\" + ver.Major + "." + ver.Minor;
                RegistryKey key = Registry.CurrentUser.OpenSubKey(productKey);
                if (key == null) {
                    key = Registry.LocalMachine.OpenSubKey(productKey);
                }
                if (key == null) {
                    Print(Strings.GetString(Strings.Err) + " " + Strings.GetString(Strings.ErrSARegKeyNotFound));
                    return false;
                }
                location = key.GetValue("Location", "") as string;
            }
            // Directory.Exists is false for an empty or null path, so an absent Location value
            // also stops the install here.
            if (parser.Install && !Directory.Exists(location)) {
                Print(Strings.GetString(Strings.Err) + " " + String.Format(Strings.GetString(Strings.ErrSALocationNotFound), location));
                return false;
            }
            if (parser.NotSetupVisualStudio) {
                return true;
            }

            int found = 0;
            foreach (VisualStudioVersion vs in s_versions) {
                // An empty version option visits every entry; otherwise only the entry whose Name
                // matches is visited.
                if (parser.Version.Length > 0 && parser.Version != vs.Name) {
                    continue;
                }
                string root = vs.RegKeyLM32;
                // A suffix of Exp turns a root ending in 9.0 into one ending in 9.0Exp.
                if (vs.HasExpRegHive) {
                    root += parser.RootSuffix;
                }
                // On 64-bit Windows the key is opened through the 32-bit view. A missing root is
                // skipped and not counted in found.
                RegistryKey rootKey = RegKeyUtil64.IsWin64() ? RegKeyUtil64.RegKeyOpenEx32(RegKeyUtil64.HKEY_LOCAL_MACHINE, root, true) : Registry.LocalMachine.OpenSubKey(root, true);
                if (rootKey == null) {
                    continue;
                }
                found++;
                // the package's own key, holding the product location
                string packageKey = @"Packages\" + typeof(Setup).Namespace;
                if (parser.Install) {
                    Print(String.Format(Strings.GetString(Strings.MiscInstalling), vs.Name));
                    RegistryKey key = rootKey.CreateSubKey(packageKey);
                    key.SetValue("Location", location);
                    key.Close();
                }
                else {
                    Print(String.Format(Strings.GetString(Strings.MiscUninstalling), vs.Name));
                    // With false, DeleteSubKeyTree does not throw when the key is missing, so
                    // uninstalling twice succeeds.
                    rootKey.DeleteSubKeyTree(packageKey, false);
                }
                rootKey.Close();
            }
            // Uninstall-all succeeds even when no version root was found, while install and plain
            // uninstall fail in that case.
            if (found == 0 && !parser.UninstallAll) {
                Print(Strings.GetString(Strings.VSNotFound));
                return false;
            }
            return true;
        }

        // writes a line to the console unless /silent, and to the /log file
        static void Print(string line) {
            // The log gets every line even in silent mode; File.AppendAllText creates the file if
            // it is missing.
            if (!s_silent) {
                Console.WriteLine(line);
            }
            if (s_logFile.Length > 0) {
                File.AppendAllText(s_logFile, line + Environment.NewLine);
            }
        }
    }
}
