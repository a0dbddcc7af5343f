/*
 * Opens the messaging sample's option dialog and main window as the program does, fills their
 * controls and clicks their buttons. Each test then checks the error text a click reports, the
 * values written back into the option set, or the messages received. A Windows Forms timer ticks
 * on the UI thread, so it can act on a modal dialog while ShowDialog or a button handler waits in
 * that dialog's message loop. The main window tests switch to a new empty temporary directory and
 * restore the old one in finally, so relative paths resolve there.
 */
using System;
using System.IO;
using System.Windows.Forms;
using TestMessage;
using Xunit;

namespace Tests
{
    // the sample messaging program's windows, as the program creates them
    [Collection("forms")]
    public class TestMessageTests
    {
        [Fact]
        public void OptionsOkWritesTheValuesBack()
        {
            OptionSet options = new OptionSet();
            // setDefaults supplies the starting values the dialog shows, including the queue name
            // testmessage checked below.
            options.setDefaults();
            Options dialog = new Options();
            dialog.setOptions(options);
            dialog.Show();
            Assert.Equal("testmessage", FormRun.Find<TextBox>(dialog, "_receiveQueueName").Text);
            FormRun.Find<RadioButton>(dialog, "_useSQLAnywhere").Checked = true;
            FormRun.Find<TextBox>(dialog, "_saConnectionString").Text = "DBF=other.db";
            FormRun.Find<TextBox>(dialog, "_receiveQueueName").Text = "inbox";

            // OK copies the edited controls into the same option set that was passed to
            // setOptions.
            Assert.Null(FormRun.Click(dialog, "_OKButton"));
            Assert.Equal(OptionSet.MessageStore.SQLAnywhere, options.MessageStoreType);
            Assert.Equal("DBF=other.db", options.SAConnectionString);
            Assert.Equal("inbox", options.ReceiveQueueName);
        }

        [Fact]
        public void EmptyConnectionStringOrQueueKeepsTheDialogOpen()
        {
            OptionSet options = new OptionSet();
            options.setDefaults();
            Options dialog = new Options();
            dialog.setOptions(options);
            // the dialog runs modal, as the main window opens it; a timer clicks it meanwhile
            string[] shown = new string[2];
            // The tick only records what it sees, and the assertions run after ShowDialog returns.
            bool openAfterErrors = false;
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate {
                // Stopping first makes the body run only once.
                timer.Stop();
                FormRun.Find<TextBox>(dialog, "_ulConnectionString").Text = "";
                shown[0] = FormRun.Click(dialog, "_OKButton");
                FormRun.Find<TextBox>(dialog, "_ulConnectionString").Text = "DBF=x.udb";
                FormRun.Find<TextBox>(dialog, "_receiveQueueName").Text = "";
                shown[1] = FormRun.Click(dialog, "_OKButton");
                // The dialog must still be open and the option set must still hold the default
                // queue name, which shows the rejected clicks wrote nothing back.
                openAfterErrors = dialog.Visible && options.ReceiveQueueName == "testmessage";
                FormRun.Find<TextBox>(dialog, "_receiveQueueName").Text = "inbox";
                // A valid entry lets OK close the dialog with DialogResult.OK, which ends
                // ShowDialog.
                FormRun.Click(dialog, "_OKButton");
            };
            timer.Start();
            Assert.Equal(DialogResult.OK, dialog.ShowDialog());
            Assert.Equal("Error: Enter a connection string for the chosen message store.", shown[0]);
            Assert.Equal("Error: Enter the name of the queue to receive messages on.", shown[1]);
            Assert.True(openAfterErrors);
            Assert.Equal("inbox", options.ReceiveQueueName);
        }

        [Fact]
        public void SendWithNoStoreOpenShowsTheErrorAndTheWindowStays()
        {
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            MainForm main = new MainForm();
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate {
                // The options button opens the dialog modally, so the timer polls the open forms
                // until a visible Options dialog appears, then fills it in from inside that
                // dialog's loop.
                foreach (Form form in Application.OpenForms) {
                    if (form is Options && form.Visible) {
                        timer.Stop();
                        // A path under a directory that doesn't exist keeps the store from opening
                        // once OK is clicked.
                        FormRun.Find<TextBox>(form, "_ulConnectionString").Text = "DBF=/nonexistent/dir/x.udb";
                        FormRun.Click(form, "_OKButton");
                        break;
                    }
                }
            };
            try {
                main.Show();
                timer.Start();
                Assert.Equal("Error: The message store could not be opened. Check the options.", FormRun.Click(main, "_optionsButton"));
                FormRun.Find<TextBox>(main, "_text").Text = "hello";
                // Sending while no store is open reports the same error and leaves the main window
                // shown.
                Assert.Equal("Error: The message store could not be opened. Check the options.", FormRun.Click(main, "_sendButton"));
                Assert.True(main.Visible);
            }
            finally {
                timer.Dispose();
                main.Close();
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void MainWindowReceivesWhatItSendsToItsQueue()
        {
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            MainForm main = new MainForm();
            try {
                main.Show();
                FormRun.Find<TextBox>(main, "_text").Text = "hello";
                Assert.Null(FormRun.Click(main, "_sendButton"));
                ListBox list = FormRun.Find<ListBox>(main, "_messages");
                // the listener thread looks for messages once a schedule period (60 seconds)
                DateTime end = DateTime.Now.AddSeconds(90);
                while (list.Items.Count == 0 && DateTime.Now < end) {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                // If nothing arrived in time, the list is empty and indexing it fails the test.
                Assert.Equal("hello", list.Items[0]);
            }
            finally {
                main.Close();
                Environment.CurrentDirectory = cwd;
            }
        }
    }
}
