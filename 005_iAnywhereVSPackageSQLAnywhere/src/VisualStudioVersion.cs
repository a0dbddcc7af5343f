/*
 * Plain record of settings for one Visual Studio version: a name, a ProgId, four registry key
 * strings and five flags, all assigned once by the constructor.
 */
namespace iAnywhere.VSPackage.SQLAnywhere {
    internal class VisualStudioVersion  {
        public string Name;
        public string ProgId;
        public string RegKeyCU32;
        public string RegKeyCUWow6432;
        public string RegKeyLM32;
        public string RegKeyLMWow6432;
        public bool ConfigToolbox;
        public bool HasExpRegHive;
        public bool EnableSAExplorer;
        public bool NoSetupVSTemplates;
        public bool CopySSDLToSA;

        /// <summary>
        /// The eleven positional arguments map one-to-one onto the fields in declaration order, so
        /// callers must keep that order; two adjacent flags swapped would still compile.
        /// </summary>
        public VisualStudioVersion(string name, string progId, string regKeyCU32, string regKeyCUWow6432, string regKeyLM32, string regKeyLMWow6432, bool configToolbox, bool hasExpRegHive, bool enableSAExplorer, bool nosetupvstemplates, bool copySSDLToSA) {
            Name = name;
            ProgId = progId;
            RegKeyCU32 = regKeyCU32;
            RegKeyCUWow6432 = regKeyCUWow6432;
            RegKeyLM32 = regKeyLM32;
            RegKeyLMWow6432 = regKeyLMWow6432;
            ConfigToolbox = configToolbox;
            HasExpRegHive = hasExpRegHive;
            EnableSAExplorer = enableSAExplorer;
            NoSetupVSTemplates = nosetupvstemplates;
            CopySSDLToSA = copySSDLToSA;
        }
    }
}
