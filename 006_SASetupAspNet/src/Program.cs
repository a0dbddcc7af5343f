/*
 * Turns on visual styles, then runs the setup wizard's sheet as the main form.
 */
using System;
using System.Windows.Forms;

namespace SASetupAspNet {
    static class Program {
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.Run(new SetupWizardSheet());
        }
    }
}
