/*
 * The wizard's sheet: the connect page, then the features page. It holds the resources the pages
 * read, the log of the setup run and the setup core that both pages share.
 */
using System;
using System.IO;
using System.Resources;
using Wizard.UI;

namespace SASetupAspNet {
    public class SetupWizardSheet : WizardSheet {
        public ResourceManager res = new ResourceManager(typeof(SetupWizardSheet));
        public static SetupCore SetupCore;
        private StringWriter log = new StringWriter();

        public SetupWizardSheet() {
            Text = res.GetString("sheet_title");
            SetupCore = new SetupCore(log);
            Pages.Add(new ConnectPage());
            Pages.Add(new FeaturesPage());
        }

        // The statements the setup ran.
        public string Log {
            get { return log.ToString(); }
        }

        public void ClearLog() {
            log.GetStringBuilder().Length = 0;
        }
    }
}
