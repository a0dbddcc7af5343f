// Stand-in for the wizard framework: a form that holds pages and shows one at a time, with Back,
// Next, Finish and Cancel buttons.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Wizard.UI
{
    [Flags]
    public enum WizardButtons
    {
        None = 0,
        Back = 1,
        Next = 2,
        Finish = 4
    }

    public class WizardPageEventArgs : CancelEventArgs
    {
    }

    public delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);

    public class WizardSheet : Form
    {
        private Panel pagePanel = new Panel();
        private Button btnBack = new Button();
        private Button btnNext = new Button();
        private Button btnFinish = new Button();
        private Button btnCancel = new Button();
        private int current = -1;

        protected List<InternalWizardPage> Pages = new List<InternalWizardPage>();

        public WizardSheet()
        {
            ClientSize = new Size(480, 360);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            pagePanel.SetBounds(0, 0, 480, 320);
            Button[] buttons = { btnBack, btnNext, btnFinish, btnCancel };
            string[] names = { "Back", "Next", "Finish", "Cancel" };
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].Name = "btn" + names[i];
                buttons[i].Text = names[i];
                buttons[i].SetBounds(150 + i * 80, 328, 75, 23);
                Controls.Add(buttons[i]);
            }
            Controls.Add(pagePanel);
            btnBack.Click += delegate {
                if (current > 0) {
                    MoveTo(current - 1);
                }
            };
            btnNext.Click += delegate {
                WizardPageEventArgs e = new WizardPageEventArgs();
                Pages[current].OnWizardNext(e);
                if (!e.Cancel && current + 1 < Pages.Count) {
                    MoveTo(current + 1);
                }
            };
            btnFinish.Click += delegate { DialogResult = DialogResult.OK; Close(); };
            btnCancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            MoveTo(0);
        }

        private void MoveTo(int index)
        {
            if (current >= 0) {
                pagePanel.Controls.Remove(Pages[current]);
            }
            current = index;
            Pages[current].Dock = DockStyle.Fill;
            pagePanel.Controls.Add(Pages[current]);
            Pages[current].OnSetActive(new CancelEventArgs());
        }

        public void SetWizardButtons(WizardButtons buttons)
        {
            btnBack.Enabled = (buttons & WizardButtons.Back) != 0;
            btnNext.Enabled = (buttons & WizardButtons.Next) != 0;
            btnFinish.Enabled = (buttons & WizardButtons.Finish) != 0;
        }
    }
}
