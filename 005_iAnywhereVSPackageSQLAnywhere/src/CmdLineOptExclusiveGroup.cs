namespace iAnywhere.VSPackage.SQLAnywhere {
    using System;

    // defines command line exclusive option group, which means only one of these options can be specified in command line
    internal sealed class CmdLineOptExclusiveGroup {
        public bool Mandatory;
        public CmdLineOption[] CmdLineOptions;

        // constructor
        public CmdLineOptExclusiveGroup(CmdLineOption[] opts, bool mandatory, params string[] optNames) {
            Mandatory = mandatory;
            CmdLineOptions = new CmdLineOption[optNames.Length];
            for (int j = 0; j < optNames.Length; j++) {
                for (int i = 0; i < opts.Length; i++) {
                    if (String.Compare(opts[i].LongName, optNames[j], true) == 0 || String.Compare(opts[i].ShortName, optNames[j], true) == 0) {
                        CmdLineOptions[j] = opts[i];
                    }
                }
            }
        }
    }
}
