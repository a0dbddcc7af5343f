namespace iAnywhere.VSPackage.SQLAnywhere {
    using System;
    using System.Reflection;
    using System.Text;
    
    internal sealed class HelpInfo {
        // assembly name
        private static AssemblyName s_assemblyName = Assembly.GetExecutingAssembly().GetName();
        // command line option key
        private static string s_optionKey = "'/' or '-'";
        // usage example
        private static string s_example = String.Format("{0} {1}, {2} {3}", s_assemblyName.Name, "/i", s_assemblyName.Name, "/u");
        // copyright
        private static string[] s_copyright = new string[] {
            "iAnywhere Solutions (R) SQL Anywhere Package for Visual Studio .NET Setup Utility Version " + s_assemblyName.Version.ToString(),
            "Copyright (C) iAnywhere Solutions 2008. All rights reserved" };

        public static void DisplayCopyright() {
            Console.WriteLine("");
            foreach (string copyright in s_copyright) {
                Console.WriteLine(copyright);
            }
            Console.WriteLine("");
        }

        public static void DisplayHelpInfo(CommandLineParser parser) {
            int maxWidth = 0;
            StringBuilder sb = new StringBuilder();
            Console.WriteLine(Strings.GetString("MiscOpts"));
            Console.WriteLine("");

            foreach (CmdLineOption opt in parser.CmdLineOptions) {
                // The first pass finds the widest UsageDemo among visible options so the second
                // pass can align the descriptions; internal options are left out of both passes.
                if (!opt.InternalUse && (opt.UsageDemo.Length > maxWidth)) {
                    maxWidth = opt.UsageDemo.Length;
                }
            }

            foreach (CmdLineOption opt in parser.CmdLineOptions) {
                if (!opt.InternalUse) {
                    sb.Length = 0;
                    sb.Append("  ");
                    sb.Append(opt.UsageDemo);
                    // Pads to two spaces past the widest demo; with the setup options "/sal <sa
                    // location>" is 18 characters, so "/help" (5) is followed by 18 - 5 + 2 = 15
                    // spaces.
                    sb.Append(new String(' ', maxWidth - opt.UsageDemo.Length + 2));
                    // UsageInfo is a resource key looked up in Strings, not display text.
                    sb.Append(Strings.GetString(opt.UsageInfo));
                    Console.WriteLine(sb.ToString());
                }
            }
            Console.WriteLine("");
            // The key text is fixed and does not follow the separators passed to Parse.
            Console.WriteLine(Strings.GetString("MiscOptKey") + " " + s_optionKey);
            Console.WriteLine("");
            Console.WriteLine(Strings.GetString("MiscExample") + " " + s_example);
        }
    }
}
