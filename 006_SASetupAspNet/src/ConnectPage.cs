/*
 * Collects a connection string and a database owner name and hands both to the shared
 * SetupWizardSheet.SetupCore before the wizard moves on. Each activation localizes the page from
 * the sheet's resources and enables Back and Next. Test Connection and Next both call
 * InitConnection on the same text, so testing is optional: Next connects again and blocks the move
 * on any exception. Once connected, Next sets the resource owner, either a validated custom name
 * or "DBA".
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Wizard.UI;

namespace SASetupAspNet {
    public class ConnectPage : InternalWizardPage {
        private IContainer components;
        private Label lblConnectionStr;
        private TextBox txtConnectionStr;
        private Button btnTestConnection;
        private Label lblAdminUser;
        private CheckBox chkCustomUser;
        private TextBox txtCustomUser;
        
        public ConnectPage() {
            InitializeComponent();
            // The handler runs every time the wizard shows this page, not only on the first
            // showing.
            SetActive += new CancelEventHandler(ConnectPage_SetActive);
        }

        private void ConnectPage_SetActive(object sender, EventArgs e) {
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            txtConnectionStr.Focus();
            SetupWizardSheet sheet = (SetupWizardSheet)GetWizard();
            Banner.Subtitle = sheet.res.GetString("connect_subtitle");
            Banner.Title = sheet.res.GetString("connect_title");
            lblConnectionStr.Text = sheet.res.GetString("connect_lblConnectionStr");
            btnTestConnection.Text = sheet.res.GetString("connect_btnTestConnection");
            lblAdminUser.Text= sheet.res.GetString("connect_lblAdminUser");
            chkCustomUser.Text= sheet.res.GetString("connect_chkCustomUser");
            // The custom-user box text is reset from resources on every activation, so a name
            // typed earlier is replaced when the user comes back to this page.
            txtCustomUser.Text= sheet.res.GetString("connect_txtCustomUser");
        }

        private void btnTestConnection_Click(object sender, EventArgs e) {
            try {
                // A thrown exception is the only failure signal here; success means InitConnection
                // returned normally.
                SetupWizardSheet.SetupCore.InitConnection(txtConnectionStr.Text);
                MessageBox.Show("Connection Successful!", "Connection Test", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception exc) {
                // Both messages are shown, outer first, joined by CRLF; exceptions nested deeper
                // than one level are not included.
                string errMsg = exc.Message;
                if (exc.InnerException != null) {
                    errMsg += "\r\n" + exc.InnerException.Message;
                }
                MessageBox.Show(errMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void chkCustomUser_CheckedChanged(object sender, EventArgs e) {
            txtCustomUser.Enabled = chkCustomUser.Checked;
        }

        private void ConnectPage_WizardNext(object sender, WizardPageEventArgs e) {
            try {
                SetupWizardSheet.SetupCore.InitConnection(txtConnectionStr.Text);
            }
            catch (Exception exc) {
                // Cancel keeps the wizard on this page, and the return skips the owner step, so no
                // owner is set after a failed connection.
                e.Cancel = true;
                string errMsg = exc.Message;
                if (exc.InnerException != null) {
                    errMsg += "\r\n" + exc.InnerException.Message;
                }
                MessageBox.Show(errMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (chkCustomUser.Checked) {
                string owner = txtCustomUser.Text.Trim();
                // The name is trimmed first, so an entry of only spaces counts as empty and is
                // rejected.
                if (string.IsNullOrEmpty(owner)) {
                    e.Cancel = true;
                    MessageBox.Show("You must specify a valid database user!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                try {
                    // ValidateOwner runs first, so SetResourceOwner is reached only for a name
                    // that did not throw; a rejected name leaves the owner unset by this call and
                    // cancels the move.
                    SetupWizardSheet.SetupCore.ValidateOwner(owner);
                    SetupWizardSheet.SetupCore.SetResourceOwner(owner);
                }
                catch (Exception ownerXcp) {
                    e.Cancel = true;
                    MessageBox.Show(ownerXcp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else {
                // With the box unchecked the owner is always "DBA", whatever text sits in the
                // disabled box.
                SetupWizardSheet.SetupCore.SetResourceOwner("DBA");
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectPage));
            this.lblConnectionStr = new System.Windows.Forms.Label();
            this.txtConnectionStr = new System.Windows.Forms.TextBox();
            this.btnTestConnection = new System.Windows.Forms.Button();
            this.lblAdminUser = new System.Windows.Forms.Label();
            this.chkCustomUser = new System.Windows.Forms.CheckBox();
            this.txtCustomUser = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(480, 64);
            this.Banner.Subtitle = "Specify a connection string to connect to the desired database";
            this.Banner.Title = "Connect to the Database";
            // 
            // lblConnectionStr
            // 
            this.lblConnectionStr.AutoSize = true;
            this.lblConnectionStr.Location = new System.Drawing.Point(3, 89);
            this.lblConnectionStr.Name = "lblConnectionStr";
            this.lblConnectionStr.Size = new System.Drawing.Size(94, 13);
            this.lblConnectionStr.TabIndex = 1;
            this.lblConnectionStr.Text = "Connection String:";
            // 
            // txtConnectionStr
            // 
            this.txtConnectionStr.Location = new System.Drawing.Point(140, 86);
            this.txtConnectionStr.Name = "txtConnectionStr";
            this.txtConnectionStr.Size = new System.Drawing.Size(322, 20);
            this.txtConnectionStr.TabIndex = 2;
            // 
            // btnTestConnection
            // 
            this.btnTestConnection.Location = new System.Drawing.Point(347, 112);
            this.btnTestConnection.Name = "btnTestConnection";
            this.btnTestConnection.Size = new System.Drawing.Size(115, 23);
            this.btnTestConnection.TabIndex = 3;
            this.btnTestConnection.Text = "Test Connection";
            this.btnTestConnection.UseVisualStyleBackColor = true;
            this.btnTestConnection.Click += new System.EventHandler(this.btnTestConnection_Click);
            // 
            // lblAdminUser
            // 
            this.lblAdminUser.Location = new System.Drawing.Point(3, 155);
            this.lblAdminUser.Name = "lblAdminUser";
            this.lblAdminUser.Size = new System.Drawing.Size(438, 58);
            this.lblAdminUser.TabIndex = 0;
            this.lblAdminUser.Text = resources.GetString("lblAdminUser.Text");
            // 
            // chkCustomUser
            // 
            this.chkCustomUser.AutoSize = true;
            this.chkCustomUser.Location = new System.Drawing.Point(6, 244);
            this.chkCustomUser.Name = "chkCustomUser";
            this.chkCustomUser.Size = new System.Drawing.Size(124, 17);
            this.chkCustomUser.TabIndex = 4;
            this.chkCustomUser.Text = "Specify Custom User";
            this.chkCustomUser.UseVisualStyleBackColor = true;
            this.chkCustomUser.CheckedChanged += new System.EventHandler(this.chkCustomUser_CheckedChanged);
            // 
            // txtCustomUser
            // 
            this.txtCustomUser.Enabled = false;
            this.txtCustomUser.Location = new System.Drawing.Point(200, 242);
            this.txtCustomUser.Name = "txtCustomUser";
            this.txtCustomUser.Size = new System.Drawing.Size(100, 20);
            this.txtCustomUser.TabIndex = 5;
            this.txtCustomUser.Text = "DBA";
            // 
            // ConnectPage
            // 
            this.Controls.Add(this.chkCustomUser);
            this.Controls.Add(this.txtCustomUser);
            this.Controls.Add(this.lblConnectionStr);
            this.Controls.Add(this.lblAdminUser);
            this.Controls.Add(this.txtConnectionStr);
            this.Controls.Add(this.btnTestConnection);
            this.Name = "ConnectPage";
            this.Size = new System.Drawing.Size(480, 320);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.ConnectPage_WizardNext);
            this.Controls.SetChildIndex(this.btnTestConnection, 0);
            this.Controls.SetChildIndex(this.txtConnectionStr, 0);
            this.Controls.SetChildIndex(this.lblAdminUser, 0);
            this.Controls.SetChildIndex(this.lblConnectionStr, 0);
            this.Controls.SetChildIndex(this.txtCustomUser, 0);
            this.Controls.SetChildIndex(this.chkCustomUser, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
