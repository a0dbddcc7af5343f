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
            options.setDefaults();
            Options dialog = new Options();
            dialog.setOptions(options);
            dialog.Show();
            Assert.Equal("testmessage", FormRun.Find<TextBox>(dialog, "_receiveQueueName").Text);
            FormRun.Find<RadioButton>(dialog, "_useSQLAnywhere").Checked = true;
            FormRun.Find<TextBox>(dialog, "_saConnectionString").Text = "DBF=other.db";
            FormRun.Find<TextBox>(dialog, "_receiveQueueName").Text = "inbox";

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
            dialog.Show();
            FormRun.Find<TextBox>(dialog, "_ulConnectionString").Text = "";
            Assert.Equal("Error: Enter a connection string for the chosen message store.", FormRun.Click(dialog, "_OKButton"));
            FormRun.Find<TextBox>(dialog, "_ulConnectionString").Text = "DBF=x.udb";
            FormRun.Find<TextBox>(dialog, "_receiveQueueName").Text = "";
            Assert.Equal("Error: Enter the name of the queue to receive messages on.", FormRun.Click(dialog, "_OKButton"));
            Assert.True(dialog.Visible);
            Assert.Equal("testmessage", options.ReceiveQueueName);
            dialog.Close();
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
                Assert.Equal("hello", list.Items[0]);
            }
            finally {
                main.Close();
                Environment.CurrentDirectory = cwd;
            }
        }
    }
}
