/*
 * Describes one command-line option (its names, type, default value, mandatory and internal-use
 * flags and help text) and also carries the parse results that CommandLineParser writes into it in
 * place.
 */
namespace iAnywhere.VSPackage.SQLAnywhere {
    using System;

    // the option definition
    internal sealed class CmdLineOption {
        public string LongName;
        public string ShortName;
        public string UsageDemo;
        public string UsageInfo;
        /// <summary>
        /// The token exactly as typed, separator included, used in error messages.
        /// </summary>
        public string Token;

        // option value
        public object Value;

        public bool Mandatory;
        /// <summary>
        /// Internal options are hidden from the help listing.
        /// </summary>
        public bool InternalUse;
        // if the option is found in the command line
        public bool FoundInCmdLine;

        public CmdLineOptionType Type;
        
        public CmdLineOption(string longName, string shortName, CmdLineOptionType type, bool mandatory, object value, bool internalUse, string usageDemo, string usageInfo) {
            LongName = longName;
            ShortName = shortName;
            Type = type;
            Mandatory = mandatory;
            Value = value;
            InternalUse = internalUse;
            UsageDemo = usageDemo;
            UsageInfo = usageInfo;
        }

        // copy constructor
        public CmdLineOption(CmdLineOption opt) {
            // Token and FoundInCmdLine are not copied, so the copy starts unparsed.
            LongName = opt.LongName;
            ShortName = opt.ShortName;
            Type = opt.Type;
            Mandatory = opt.Mandatory;
            Value = opt.Value;
            InternalUse = opt.InternalUse;
            UsageDemo = opt.UsageDemo;
            UsageInfo = opt.UsageInfo;
        }
    }
}
