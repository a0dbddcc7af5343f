/*
 * The program's main window. It keeps one OptionSet, opens a manager of the messaging library on
 * the chosen store, lists the messages that arrive on the receive queue and sends the text typed
 * in it to the address typed beside it. The Options button edits the OptionSet; on OK the manager
 * is opened again with the new values.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using iAnywhere.QAnywhere.StandAloneClient;

namespace TestMessage
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox _messages;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox _text;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox _address;
		private System.Windows.Forms.Button _sendButton;
		private System.Windows.Forms.Button _optionsButton;
		private OptionSet _options = new OptionSet();
		private QAManager _manager;

		public MainForm()
		{
			InitializeComponent();
			_options.setDefaults();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this._messages = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this._text = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this._address = new System.Windows.Forms.TextBox();
			this._sendButton = new System.Windows.Forms.Button();
			this._optionsButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			resources.ApplyResources(this._messages, "_messages");
			this._messages.Name = "_messages";
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			resources.ApplyResources(this._text, "_text");
			this._text.Name = "_text";
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			resources.ApplyResources(this._address, "_address");
			this._address.Name = "_address";
			resources.ApplyResources(this._sendButton, "_sendButton");
			this._sendButton.Name = "_sendButton";
			this._sendButton.Click += new System.EventHandler(this._sendButton_Click);
			resources.ApplyResources(this._optionsButton, "_optionsButton");
			this._optionsButton.Name = "_optionsButton";
			this._optionsButton.Click += new System.EventHandler(this._optionsButton_Click);
			this.AcceptButton = this._sendButton;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._messages);
			this.Controls.Add(this.label1);
			this.Controls.Add(this._text);
			this.Controls.Add(this.label3);
			this.Controls.Add(this._address);
			this.Controls.Add(this._sendButton);
			this.Controls.Add(this._optionsButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

// MainForm_Load
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			openManager();
			_address.Text = _options.ReceiveQueueName;
		}

// openManager - opens a manager on the chosen store and listens on the receive queue
		private void openManager()
		{
			try
			{
				_manager = QAManagerFactory.Instance.CreateQAManager();
				if (_options.MessageStoreType == OptionSet.MessageStore.UltraLite)
					_manager.SetProperty("CONNECT_PARAMS", _options.ULConnectionString);
				else
					_manager.SetProperty("CONNECT_PARAMS", _options.SAConnectionString);
				_manager.SetProperty("STORE_ID", Environment.MachineName);
				_manager.Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT);
				_manager.SetMessageListener(_options.ReceiveQueueName, new MessageListener(onMessage));
				_manager.Start();
			}
			catch (QAException)
			{
				_manager = null;
				MessageList.showError("OpenFailed");
			}
		}

// closeManager
		private void closeManager()
		{
			if (_manager != null)
			{
				_manager.Close();
				_manager = null;
			}
		}

// onMessage - runs on the listener thread; the list is filled on the window's thread
		private void onMessage(QAMessage msg)
		{
			QATextMessage text = msg as QATextMessage;
			if (text != null)
				BeginInvoke(new MethodInvoker(delegate { _messages.Items.Add(text.Text); }));
		}

// _sendButton_Click
		private void _sendButton_Click(object sender, System.EventArgs e)
		{
			// no store is open after a failed open
			if (_manager == null)
			{
				MessageList.showError("OpenFailed");
				return;
			}
			try
			{
				QATextMessage msg = _manager.CreateTextMessage();
				msg.Text = _text.Text;
				_manager.PutMessage(_address.Text, msg);
				_text.Text = "";
			}
			catch (QAException)
			{
				MessageList.showError("SendFailed");
			}
		}

// _optionsButton_Click
		private void _optionsButton_Click(object sender, System.EventArgs e)
		{
			Options options = new Options();
			options.setOptions(_options);
			if (options.ShowDialog(this) == DialogResult.OK)
			{
				closeManager();
				openManager();
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			closeManager();
			base.OnFormClosed(e);
		}
	}
}
