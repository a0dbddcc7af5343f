/*
 * Edits an OptionSet that the caller passes in through setOptions, which must happen before the
 * form loads, because Options_Load reads _options to fill the text boxes and pick a radio button.
 * Either radio button's change calls SetState, so only the connection string box for the chosen
 * store is editable. On OK the input is validated. If it is valid, every field is written back
 * into that same shared object, and the caller reads it through getOptions. If it is not, the
 * dialog stays open.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TestMessage
{
	public class Options : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button _OKButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox _receiveQueueName;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox _ulConnectionString;
		private System.Windows.Forms.TextBox _saConnectionString;
		private System.Windows.Forms.RadioButton _useUltraLite;
		private System.Windows.Forms.RadioButton _useSQLAnywhere;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
		/// <summary>
		/// Held by reference and shared with the caller, so it must be non-null before the form
		/// loads.
		/// </summary>
		private OptionSet _options;

		public Options()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Options));
			this._OKButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this._receiveQueueName = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this._ulConnectionString = new System.Windows.Forms.TextBox();
			this._saConnectionString = new System.Windows.Forms.TextBox();
			this._useUltraLite = new System.Windows.Forms.RadioButton();
			this._useSQLAnywhere = new System.Windows.Forms.RadioButton();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// _OKButton
			// 
			resources.ApplyResources(this._OKButton, "_OKButton");
			this._OKButton.Name = "_OKButton";
			this._OKButton.Click += new System.EventHandler(this._OKButton_Click);
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// _receiveQueueName
			// 
			resources.ApplyResources(this._receiveQueueName, "_receiveQueueName");
			this._receiveQueueName.Name = "_receiveQueueName";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this._ulConnectionString);
			this.groupBox1.Controls.Add(this._saConnectionString);
			this.groupBox1.Controls.Add(this._useUltraLite);
			this.groupBox1.Controls.Add(this._useSQLAnywhere);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// _ulConnectionString
			// 
			resources.ApplyResources(this._ulConnectionString, "_ulConnectionString");
			this._ulConnectionString.Name = "_ulConnectionString";
			this._ulConnectionString.TabStop = false;
			// 
			// _saConnectionString
			// 
			resources.ApplyResources(this._saConnectionString, "_saConnectionString");
			this._saConnectionString.Name = "_saConnectionString";
			this._saConnectionString.TabStop = false;
			// 
			// _useUltraLite
			// 
			resources.ApplyResources(this._useUltraLite, "_useUltraLite");
			this._useUltraLite.Name = "_useUltraLite";
			this._useUltraLite.TabStop = true;
			this._useUltraLite.UseVisualStyleBackColor = true;
			this._useUltraLite.CheckedChanged += new System.EventHandler(this._useUltraLite_CheckedChanged);
			// 
			// _useSQLAnywhere
			// 
			resources.ApplyResources(this._useSQLAnywhere, "_useSQLAnywhere");
			this._useSQLAnywhere.Name = "_useSQLAnywhere";
			this._useSQLAnywhere.TabStop = true;
			this._useSQLAnywhere.UseVisualStyleBackColor = true;
			this._useSQLAnywhere.CheckedChanged += new System.EventHandler(this._useSQLAnywhere_CheckedChanged);
			// 
			// Options
			// 
			this.AcceptButton = this._OKButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this._receiveQueueName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._OKButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Options";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.Options_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Methods

		/// <summary>
		/// Ensures the form is filled out correctly
		/// </summary>
		/// <returns>Returns true if the form is valid, false otherwise</returns>
		private bool validateForm()
		{
			// Only the chosen store's connection string must be non-empty. Checks stop at the
			// first failure and focus the empty box.
			if(_useUltraLite.Checked)
			{
				if (_ulConnectionString.TextLength == 0)
				{
					MessageList.showError("NoConnectionString");
					_ulConnectionString.Focus();
					return false;
				}
			}
			else
			{
				if (_saConnectionString.TextLength == 0)
				{
					MessageList.showError("NoConnectionString");
					_saConnectionString.Focus();
					return false;
				}
			}
			if (_receiveQueueName.TextLength == 0)
			{
				MessageList.showError("NoQueue");
				_receiveQueueName.Focus();
				return false;
			}
			return true;
		}

// _OKButton_Click
		private void _OKButton_Click(object sender, System.EventArgs e)
		{
			if (this.validateForm())
			{
				if (_useUltraLite.Checked)
					_options.MessageStoreType = OptionSet.MessageStore.UltraLite;
				else
					_options.MessageStoreType = OptionSet.MessageStore.SQLAnywhere;
				// Both strings are saved whatever the chosen store, so the unselected one keeps
				// whatever text its box held.
				_options.SAConnectionString = _saConnectionString.Text;
				_options.ULConnectionString = _ulConnectionString.Text;
				_options.ReceiveQueueName = _receiveQueueName.Text;
				DialogResult = DialogResult.OK;
			}
		}

// setOptions
		public void setOptions(OptionSet options)
		{
			_options = options;
		}
// getOptions
		public OptionSet getOptions()
		{
			return _options;
		}

// Options_Load - Setup form from options
		private void Options_Load(object sender, System.EventArgs e)
		{
			_ulConnectionString.Text = _options.ULConnectionString;
			_saConnectionString.Text = _options.SAConnectionString;
			// Any value other than UltraLite selects the server store button.
			if(_options.MessageStoreType == OptionSet.MessageStore.UltraLite)
			{
				_useUltraLite.Checked = true;
			}
			else
			{
				_useSQLAnywhere.Checked = true;
			}
			// Called directly so the enabled boxes match the selection even if setting Checked
			// raised no CheckedChanged event.
			SetState();
			_receiveQueueName.Text = _options.ReceiveQueueName;
		}

// Sets the Enabled state of the conncection strting textfields
		private void SetState()
		{
			// Reads only _useUltraLite, so the result depends solely on that button.
			if(_useUltraLite.Checked)
			{
				_ulConnectionString.Enabled = true;
				_saConnectionString.Enabled = false;
			}
			else
			{
				_ulConnectionString.Enabled = false;
				_saConnectionString.Enabled = true;
			}
		}

// _useUltraLite_CheckedChanged
		private void _useUltraLite_CheckedChanged(object sender, System.EventArgs e)
		{
			// Both buttons refresh state, since checking one unchecks the other and can fire both
			// events. SetState gives the same result either way.
			SetState();
		}
//_useSQLAnywhere_CheckedChanged
		private void _useSQLAnywhere_CheckedChanged(object sender, System.EventArgs e)
		{
			SetState();
		}
		#endregion
	}
}
