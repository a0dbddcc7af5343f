// Stand-in for the wizard framework: a page of a WizardSheet, with a banner at its top.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Wizard.UI
{
    public class WizardBanner : Panel
    {
        private Label lblTitle = new Label();
        private Label lblSubtitle = new Label();

        public WizardBanner()
        {
            BackColor = Color.White;
            lblTitle.SetBounds(8, 8, 460, 20);
            lblTitle.Font = new Font(lblTitle.Font, FontStyle.Bold);
            lblSubtitle.SetBounds(24, 32, 444, 28);
            Controls.Add(lblTitle);
            Controls.Add(lblSubtitle);
        }

        public string Title { get { return lblTitle.Text; } set { lblTitle.Text = value; } }

        public string Subtitle { get { return lblSubtitle.Text; } set { lblSubtitle.Text = value; } }
    }

    public class InternalWizardPage : UserControl
    {
        protected WizardBanner Banner = new WizardBanner();

        public event CancelEventHandler SetActive;
        public event WizardPageEventHandler WizardNext;

        public InternalWizardPage()
        {
            Banner.Dock = DockStyle.Top;
            Controls.Add(Banner);
        }

        protected WizardSheet GetWizard()
        {
            return (WizardSheet)ParentForm;
        }

        protected void SetWizardButtons(WizardButtons buttons)
        {
            GetWizard().SetWizardButtons(buttons);
        }

        internal void OnSetActive(CancelEventArgs e)
        {
            if (SetActive != null) {
                SetActive(this, e);
            }
        }

        internal void OnWizardNext(WizardPageEventArgs e)
        {
            if (WizardNext != null) {
                WizardNext(this, e);
            }
        }
    }
}
