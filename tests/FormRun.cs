using System;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    // clicks a button of a form and closes the message box the click shows, if any
    static class FormRun
    {
        public static string Click(Form owner, string buttonName)
        {
            string shown = null;
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate {
                // a message box (Mono's form with the msgbox_text field), whichever form owns it
                foreach (Form form in Application.OpenForms) {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text != null && form.Visible) {
                        shown = form.Text + ": " + text.GetValue(form);
                        form.Close();
                        break;
                    }
                }
            };
            timer.Start();
            ((Button)owner.Controls.Find(buttonName, true)[0]).PerformClick();
            timer.Stop();
            timer.Dispose();
            return shown;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }
    }
}
