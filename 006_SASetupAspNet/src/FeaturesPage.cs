/*
 * Lets the user choose, for each feature, to add it or remove it and whether to preserve existing
 * data, then runs the setup through the shared SetupWizardSheet.SetupCore. Each activation reads
 * the installed feature versions to show a detected flag per row, and enables Next only while some
 * add or remove box is checked. EnsureSingleSelect keeps each add/remove pair mutually exclusive
 * and refreshes the buttons. Next registers one modification per checked row and runs the setup.
 * On failure it cancels the move and clears both the sheet's log and the registered modifications.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Wizard.UI;

namespace SASetupAspNet {
    public class FeaturesPage : InternalWizardPage {
        private IContainer components;
        private Label lblAdd;
        private Label lblRemove;
        private Label lblMembership;
        private Label lblRoles;
        private Label lblProfile;
        private Label lblPersonalization;
        private Label lblWebEvents;
        private CheckBox chkAddMem;
        private CheckBox chkRmvMem;
        private CheckBox chkRmvRol;
        private CheckBox chkAddRol;
        private CheckBox chkRmvPer;
        private CheckBox chkRmvPro;
        private CheckBox chkAddPer;
        private CheckBox chkAddPro;
        private CheckBox chkRmvWbe;
        private CheckBox chkAddWbe;
        private Label lblPreserve;
        private CheckBox chkPreserve;
        private Label lblFlagRol;
        private Label lblFlagMem;
        private Label lblFlagPro;
        private Label lblFlagPer;
        private Label lblFlagWbe;

        public FeaturesPage() {
            InitializeComponent();
        }

        private void FeaturesPage_SetActive(object sender, CancelEventArgs e) {
            // Next is enabled only if at least one add or remove box is checked; chkPreserve does
            // not count.
            if (AnyCheckboxesChecked()){
                SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            }
            else{
                SetWizardButtons(WizardButtons.Back);
            }
            // Index 0, the common part, is not read here. Any value other than the string "0"
            // shows that row's flag.
            string[] sVersions = SetupWizardSheet.SetupCore.GetInstalledFeatureVersions();
            lblFlagMem.Visible = sVersions[(int)Feature.Membership] != "0";
            lblFlagRol.Visible = sVersions[(int)Feature.Roles] != "0";
            lblFlagPro.Visible = sVersions[(int)Feature.Profile] != "0";
            lblFlagPer.Visible = sVersions[(int)Feature.Personalization] != "0";
            lblFlagWbe.Visible = sVersions[(int)Feature.WebEvents] != "0";
            // Resource text replaces the designer text on every activation, including the text of
            // the flag labels made visible above.
            SetupWizardSheet sheet = (SetupWizardSheet)GetWizard();
            Banner.Subtitle = sheet.res.GetString("features_subtitle");
            Banner.Title = sheet.res.GetString("features_title");
            lblAdd.Text = sheet.res.GetString("features_lblAdd");
            lblRemove.Text = sheet.res.GetString("features_lblRemove");
            lblMembership.Text = sheet.res.GetString("features_lblMembership");
            lblRoles.Text = sheet.res.GetString("features_lblRoles");
            lblProfile.Text = sheet.res.GetString("features_lblProfile");
            lblPersonalization.Text= sheet.res.GetString("features_lblPersonalization");
            lblWebEvents.Text = sheet.res.GetString("features_lblWebEvents");
            chkPreserve.Text = sheet.res.GetString("features_chkPreserve");
            lblPreserve.Text = sheet.res.GetString("features_lblPreserve");
            lblFlagRol.Text = sheet.res.GetString("features_lblFlagRol");
            lblFlagMem.Text = sheet.res.GetString("features_lblFlagMem");
            lblFlagPro.Text = sheet.res.GetString("features_lblFlagPro");
            lblFlagPer.Text = sheet.res.GetString("features_lblFlagPer");
            lblFlagWbe.Text = sheet.res.GetString("features_lblFlagWbe");
        }

        private void FeaturesPage_WizardNext(object sender, WizardPageEventArgs e) {
            // The preserve flag is passed before the try, so it is set even when registration or
            // the run throws.
            SetupWizardSheet.SetupCore.SetPreserveData(chkPreserve.Checked);
            try{
                // Add is tested first, so a row yields 'A' when its add box is checked and 'R'
                // only when just the remove box is. Example: if only the roles remove box is
                // checked, the only call made is (Roles, 'R').
                if (chkAddMem.Checked || chkRmvMem.Checked) {
                    SetupWizardSheet.SetupCore.RegisterFeatureModification(Feature.Membership, chkAddMem.Checked ? 'A' : 'R');
                }
                if (chkAddRol.Checked || chkRmvRol.Checked) {
                    SetupWizardSheet.SetupCore.RegisterFeatureModification(Feature.Roles, chkAddRol.Checked ? 'A' : 'R');
                }
                if (chkAddPro.Checked || chkRmvPro.Checked){
                    SetupWizardSheet.SetupCore.RegisterFeatureModification(Feature.Profile, chkAddPro.Checked ? 'A' : 'R');
                }
                if (chkAddPer.Checked || chkRmvPer.Checked){
                    SetupWizardSheet.SetupCore.RegisterFeatureModification(Feature.Personalization, chkAddPer.Checked ? 'A' : 'R');
                }
                if (chkAddWbe.Checked || chkRmvWbe.Checked){
                    SetupWizardSheet.SetupCore.RegisterFeatureModification(Feature.WebEvents, chkAddWbe.Checked ? 'A' : 'R');
                }
                // Run Setup and check if succesful
                if (SetupWizardSheet.SetupCore.RunAspNetSetup()) {
                    // On success only the buttons change to Finish; e.Cancel stays false, so the
                    // page does not block the move.
                    SetWizardButtons(WizardButtons.Finish);
                }
                else { // If there was at least one error, cancel and clear log.
                    // Discarding the registered modifications means the next press of Next
                    // registers them again from the checkbox state alone.
                    e.Cancel = true;
                    ((SetupWizardSheet)ParentForm).ClearLog();
                    SetupWizardSheet.SetupCore.ClearModificationLists();
                }
            }
            catch (Exception exc){
                // An exception from registration or the run gets the same cleanup as a failed run,
                // plus a message box showing its text.
                e.Cancel = true;
                ((SetupWizardSheet)ParentForm).ClearLog();
                SetupWizardSheet.SetupCore.ClearModificationLists();
                MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Enforce that cannot have both actions on the same feature
        private void EnsureSingleSelect(CheckBox current, CheckBox opposite){
            // Only a check clears the opposite box; unchecking leaves the pair alone. Clearing the
            // opposite box raises its CheckedChanged, which calls back here with the roles
            // swapped. That call sees an unchecked box and only recomputes the buttons, so the
            // recursion stops after one level.
            if (current.Checked) {
                opposite.Checked = false;
            }
            // Buttons are recomputed on every change, check or uncheck, so unchecking the last box
            // disables Next.
            if (AnyCheckboxesChecked()) {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            }
            else {
                SetWizardButtons(WizardButtons.Back);
            }
        }

        /// <summary>
        /// The preserve box is not part of this test, so checking it alone never enables Next.
        /// </summary>
        private bool AnyCheckboxesChecked() {
            return chkAddMem.Checked || chkRmvMem.Checked || chkAddRol.Checked || chkRmvRol.Checked ||
                chkAddPro.Checked || chkRmvPro.Checked || chkAddPer.Checked || chkRmvPer.Checked ||
                chkAddWbe.Checked || chkRmvWbe.Checked;
        }

        /// <summary>
        /// Each handler passes its own box first and the box in the other column of the same row
        /// second.
        /// </summary>
        private void chkAddMem_CheckedChanged(object sender, EventArgs e) {
            EnsureSingleSelect(chkAddMem, chkRmvMem);
        }

        private void chkAddRol_CheckedChanged(object sender, EventArgs e) {
            EnsureSingleSelect(chkAddRol, chkRmvRol);
        }

        private void chkAddPro_CheckedChanged(object sender, EventArgs e) {
            EnsureSingleSelect(chkAddPro, chkRmvPro);
        }

        private void chkAddPer_CheckedChanged(object sender, EventArgs e) {
            EnsureSingleSelect(chkAddPer, chkRmvPer);
        }

        private void chkAddWbe_CheckedChanged(object sender, EventArgs e) {
            EnsureSingleSelect(chkAddWbe, chkRmvWbe);
        }

        private void chkRmvMem_CheckedChanged(object sender, EventArgs e) {
            EnsureSingleSelect(chkRmvMem, chkAddMem);
        }

        private void chkRmvRol_CheckedChanged(object sender, EventArgs e) {
            EnsureSingleSelect(chkRmvRol, chkAddRol);
        }

        private void chkRmvPro_CheckedChanged(object sender, EventArgs e) {
            EnsureSingleSelect(chkRmvPro, chkAddPro);
        }

        private void chkRmvPer_CheckedChanged(object sender, EventArgs e) {
            EnsureSingleSelect(chkRmvPer, chkAddPer);
        }

        private void chkRmvWbe_CheckedChanged(object sender, EventArgs e) {
            EnsureSingleSelect(chkRmvWbe, chkAddWbe);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeaturesPage));
            this.lblAdd = new System.Windows.Forms.Label();
            this.lblRemove = new System.Windows.Forms.Label();
            this.lblMembership = new System.Windows.Forms.Label();
            this.lblRoles = new System.Windows.Forms.Label();
            this.lblProfile = new System.Windows.Forms.Label();
            this.lblPersonalization = new System.Windows.Forms.Label();
            this.lblWebEvents = new System.Windows.Forms.Label();
            this.chkAddMem = new System.Windows.Forms.CheckBox();
            this.chkRmvMem = new System.Windows.Forms.CheckBox();
            this.chkRmvRol = new System.Windows.Forms.CheckBox();
            this.chkAddRol = new System.Windows.Forms.CheckBox();
            this.chkRmvPer = new System.Windows.Forms.CheckBox();
            this.chkRmvPro = new System.Windows.Forms.CheckBox();
            this.chkAddPer = new System.Windows.Forms.CheckBox();
            this.chkAddPro = new System.Windows.Forms.CheckBox();
            this.chkRmvWbe = new System.Windows.Forms.CheckBox();
            this.chkAddWbe = new System.Windows.Forms.CheckBox();
            this.lblPreserve = new System.Windows.Forms.Label();
            this.chkPreserve = new System.Windows.Forms.CheckBox();
            this.lblFlagRol = new System.Windows.Forms.Label();
            this.lblFlagMem = new System.Windows.Forms.Label();
            this.lblFlagPro = new System.Windows.Forms.Label();
            this.lblFlagPer = new System.Windows.Forms.Label();
            this.lblFlagWbe = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(480, 64);
            this.Banner.Subtitle = "Select features to add or remove";
            this.Banner.Title = "Choose Features";
            // 
            // lblAdd
            // 
            this.lblAdd.AutoSize = true;
            this.lblAdd.Location = new System.Drawing.Point(340, 74);
            this.lblAdd.Name = "lblAdd";
            this.lblAdd.Size = new System.Drawing.Size(26, 13);
            this.lblAdd.TabIndex = 1;
            this.lblAdd.Text = "Add";
            // 
            // lblRemove
            // 
            this.lblRemove.AutoSize = true;
            this.lblRemove.Location = new System.Drawing.Point(400, 74);
            this.lblRemove.Name = "lblRemove";
            this.lblRemove.Size = new System.Drawing.Size(47, 13);
            this.lblRemove.TabIndex = 1;
            this.lblRemove.Text = "Remove";
            // 
            // lblMembership
            // 
            this.lblMembership.AutoSize = true;
            this.lblMembership.Location = new System.Drawing.Point(12, 100);
            this.lblMembership.Name = "lblMembership";
            this.lblMembership.Size = new System.Drawing.Size(64, 13);
            this.lblMembership.TabIndex = 1;
            this.lblMembership.Text = "Membership";
            // 
            // lblRoles
            // 
            this.lblRoles.AutoSize = true;
            this.lblRoles.Location = new System.Drawing.Point(12, 126);
            this.lblRoles.Name = "lblRoles";
            this.lblRoles.Size = new System.Drawing.Size(34, 13);
            this.lblRoles.TabIndex = 1;
            this.lblRoles.Text = "Roles";
            // 
            // lblProfile
            // 
            this.lblProfile.AutoSize = true;
            this.lblProfile.Location = new System.Drawing.Point(12, 152);
            this.lblProfile.Name = "lblProfile";
            this.lblProfile.Size = new System.Drawing.Size(36, 13);
            this.lblProfile.TabIndex = 1;
            this.lblProfile.Text = "Profile";
            // 
            // lblPersonalization
            // 
            this.lblPersonalization.AutoSize = true;
            this.lblPersonalization.Location = new System.Drawing.Point(12, 178);
            this.lblPersonalization.Name = "lblPersonalization";
            this.lblPersonalization.Size = new System.Drawing.Size(131, 13);
            this.lblPersonalization.TabIndex = 1;
            this.lblPersonalization.Text = "Web Parts Personalization";
            // 
            // lblWebEvents
            // 
            this.lblWebEvents.AutoSize = true;
            this.lblWebEvents.Location = new System.Drawing.Point(12, 204);
            this.lblWebEvents.Name = "lblWebEvents";
            this.lblWebEvents.Size = new System.Drawing.Size(158, 13);
            this.lblWebEvents.TabIndex = 1;
            this.lblWebEvents.Text = "Web Events (Health Monitoring)";
            // 
            // chkAddMem
            // 
            this.chkAddMem.AutoSize = true;
            this.chkAddMem.Location = new System.Drawing.Point(346, 100);
            this.chkAddMem.Name = "chkAddMem";
            this.chkAddMem.Size = new System.Drawing.Size(15, 14);
            this.chkAddMem.TabIndex = 2;
            this.chkAddMem.UseVisualStyleBackColor = true;
            this.chkAddMem.CheckedChanged += new System.EventHandler(this.chkAddMem_CheckedChanged);
            // 
            // chkRmvMem
            // 
            this.chkRmvMem.AutoSize = true;
            this.chkRmvMem.Location = new System.Drawing.Point(416, 100);
            this.chkRmvMem.Name = "chkRmvMem";
            this.chkRmvMem.Size = new System.Drawing.Size(15, 14);
            this.chkRmvMem.TabIndex = 2;
            this.chkRmvMem.UseVisualStyleBackColor = true;
            this.chkRmvMem.CheckedChanged += new System.EventHandler(this.chkRmvMem_CheckedChanged);
            // 
            // chkRmvRol
            // 
            this.chkRmvRol.AutoSize = true;
            this.chkRmvRol.Location = new System.Drawing.Point(416, 126);
            this.chkRmvRol.Name = "chkRmvRol";
            this.chkRmvRol.Size = new System.Drawing.Size(15, 14);
            this.chkRmvRol.TabIndex = 2;
            this.chkRmvRol.UseVisualStyleBackColor = true;
            this.chkRmvRol.CheckedChanged += new System.EventHandler(this.chkRmvRol_CheckedChanged);
            // 
            // chkAddRol
            // 
            this.chkAddRol.AutoSize = true;
            this.chkAddRol.Location = new System.Drawing.Point(346, 126);
            this.chkAddRol.Name = "chkAddRol";
            this.chkAddRol.Size = new System.Drawing.Size(15, 14);
            this.chkAddRol.TabIndex = 2;
            this.chkAddRol.UseVisualStyleBackColor = true;
            this.chkAddRol.CheckedChanged += new System.EventHandler(this.chkAddRol_CheckedChanged);
            // 
            // chkRmvPer
            // 
            this.chkRmvPer.AutoSize = true;
            this.chkRmvPer.Location = new System.Drawing.Point(416, 178);
            this.chkRmvPer.Name = "chkRmvPer";
            this.chkRmvPer.Size = new System.Drawing.Size(15, 14);
            this.chkRmvPer.TabIndex = 2;
            this.chkRmvPer.UseVisualStyleBackColor = true;
            this.chkRmvPer.CheckedChanged += new System.EventHandler(this.chkRmvPer_CheckedChanged);
            // 
            // chkRmvPro
            // 
            this.chkRmvPro.AutoSize = true;
            this.chkRmvPro.Location = new System.Drawing.Point(416, 152);
            this.chkRmvPro.Name = "chkRmvPro";
            this.chkRmvPro.Size = new System.Drawing.Size(15, 14);
            this.chkRmvPro.TabIndex = 2;
            this.chkRmvPro.UseVisualStyleBackColor = true;
            this.chkRmvPro.CheckedChanged += new System.EventHandler(this.chkRmvPro_CheckedChanged);
            // 
            // chkAddPer
            // 
            this.chkAddPer.AutoSize = true;
            this.chkAddPer.Location = new System.Drawing.Point(346, 178);
            this.chkAddPer.Name = "chkAddPer";
            this.chkAddPer.Size = new System.Drawing.Size(15, 14);
            this.chkAddPer.TabIndex = 2;
            this.chkAddPer.UseVisualStyleBackColor = true;
            this.chkAddPer.CheckedChanged += new System.EventHandler(this.chkAddPer_CheckedChanged);
            // 
            // chkAddPro
            // 
            this.chkAddPro.AutoSize = true;
            this.chkAddPro.Location = new System.Drawing.Point(346, 152);
            this.chkAddPro.Name = "chkAddPro";
            this.chkAddPro.Size = new System.Drawing.Size(15, 14);
            this.chkAddPro.TabIndex = 2;
            this.chkAddPro.UseVisualStyleBackColor = true;
            this.chkAddPro.CheckedChanged += new System.EventHandler(this.chkAddPro_CheckedChanged);
            // 
            // chkRmvWbe
            // 
            this.chkRmvWbe.AutoSize = true;
            this.chkRmvWbe.Location = new System.Drawing.Point(416, 204);
            this.chkRmvWbe.Name = "chkRmvWbe";
            this.chkRmvWbe.Size = new System.Drawing.Size(15, 14);
            this.chkRmvWbe.TabIndex = 2;
            this.chkRmvWbe.UseVisualStyleBackColor = true;
            this.chkRmvWbe.CheckedChanged += new System.EventHandler(this.chkRmvWbe_CheckedChanged);
            // 
            // chkAddWbe
            // 
            this.chkAddWbe.AutoSize = true;
            this.chkAddWbe.Location = new System.Drawing.Point(346, 204);
            this.chkAddWbe.Name = "chkAddWbe";
            this.chkAddWbe.Size = new System.Drawing.Size(15, 14);
            this.chkAddWbe.TabIndex = 2;
            this.chkAddWbe.UseVisualStyleBackColor = true;
            this.chkAddWbe.CheckedChanged += new System.EventHandler(this.chkAddWbe_CheckedChanged);
            // 
            // lblPreserve
            // 
            this.lblPreserve.Location = new System.Drawing.Point(12, 233);
            this.lblPreserve.Name = "lblPreserve";
            this.lblPreserve.Size = new System.Drawing.Size(427, 57);
            this.lblPreserve.TabIndex = 3;
            this.lblPreserve.Text = resources.GetString("lblPreserve.Text");
            // 
            // chkPreserve
            // 
            this.chkPreserve.AutoSize = true;
            this.chkPreserve.Checked = true;
            this.chkPreserve.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkPreserve.Location = new System.Drawing.Point(15, 293);
            this.chkPreserve.Name = "chkPreserve";
            this.chkPreserve.Size = new System.Drawing.Size(94, 17);
            this.chkPreserve.TabIndex = 4;
            this.chkPreserve.Text = "Preserve Data";
            this.chkPreserve.UseVisualStyleBackColor = true;
            // 
            // lblFlagRol
            // 
            this.lblFlagRol.AutoSize = true;
            this.lblFlagRol.ForeColor = System.Drawing.Color.Green;
            this.lblFlagRol.Location = new System.Drawing.Point(213, 126);
            this.lblFlagRol.Name = "lblFlagRol";
            this.lblFlagRol.Size = new System.Drawing.Size(90, 13);
            this.lblFlagRol.TabIndex = 5;
            this.lblFlagRol.Text = "Feature Detected";
            this.lblFlagRol.Visible = false;
            // 
            // lblFlagMem
            // 
            this.lblFlagMem.AutoSize = true;
            this.lblFlagMem.ForeColor = System.Drawing.Color.Green;
            this.lblFlagMem.Location = new System.Drawing.Point(213, 100);
            this.lblFlagMem.Name = "lblFlagMem";
            this.lblFlagMem.Size = new System.Drawing.Size(90, 13);
            this.lblFlagMem.TabIndex = 6;
            this.lblFlagMem.Text = "Feature Detected";
            this.lblFlagMem.Visible = false;
            // 
            // lblFlagPro
            // 
            this.lblFlagPro.AutoSize = true;
            this.lblFlagPro.ForeColor = System.Drawing.Color.Green;
            this.lblFlagPro.Location = new System.Drawing.Point(213, 152);
            this.lblFlagPro.Name = "lblFlagPro";
            this.lblFlagPro.Size = new System.Drawing.Size(90, 13);
            this.lblFlagPro.TabIndex = 7;
            this.lblFlagPro.Text = "Feature Detected";
            this.lblFlagPro.Visible = false;
            // 
            // lblFlagPer
            // 
            this.lblFlagPer.AutoSize = true;
            this.lblFlagPer.ForeColor = System.Drawing.Color.Green;
            this.lblFlagPer.Location = new System.Drawing.Point(213, 178);
            this.lblFlagPer.Name = "lblFlagPer";
            this.lblFlagPer.Size = new System.Drawing.Size(90, 13);
            this.lblFlagPer.TabIndex = 8;
            this.lblFlagPer.Text = "Feature Detected";
            this.lblFlagPer.Visible = false;
            // 
            // lblFlagWbe
            // 
            this.lblFlagWbe.AutoSize = true;
            this.lblFlagWbe.ForeColor = System.Drawing.Color.Green;
            this.lblFlagWbe.Location = new System.Drawing.Point(213, 204);
            this.lblFlagWbe.Name = "lblFlagWbe";
            this.lblFlagWbe.Size = new System.Drawing.Size(90, 13);
            this.lblFlagWbe.TabIndex = 9;
            this.lblFlagWbe.Text = "Feature Detected";
            this.lblFlagWbe.Visible = false;
            // 
            // FeaturesPage
            // 
            this.Controls.Add(this.lblFlagWbe);
            this.Controls.Add(this.lblFlagPer);
            this.Controls.Add(this.lblFlagPro);
            this.Controls.Add(this.lblFlagMem);
            this.Controls.Add(this.lblFlagRol);
            this.Controls.Add(this.chkAddMem);
            this.Controls.Add(this.lblAdd);
            this.Controls.Add(this.chkPreserve);
            this.Controls.Add(this.chkAddPer);
            this.Controls.Add(this.chkAddWbe);
            this.Controls.Add(this.chkAddPro);
            this.Controls.Add(this.chkAddRol);
            this.Controls.Add(this.lblRemove);
            this.Controls.Add(this.lblPreserve);
            this.Controls.Add(this.chkRmvPro);
            this.Controls.Add(this.chkRmvMem);
            this.Controls.Add(this.chkRmvWbe);
            this.Controls.Add(this.chkRmvPer);
            this.Controls.Add(this.chkRmvRol);
            this.Controls.Add(this.lblMembership);
            this.Controls.Add(this.lblRoles);
            this.Controls.Add(this.lblProfile);
            this.Controls.Add(this.lblWebEvents);
            this.Controls.Add(this.lblPersonalization);
            this.Name = "FeaturesPage";
            this.Size = new System.Drawing.Size(480, 320);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.FeaturesPage_WizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(FeaturesPage_SetActive);
            this.Controls.SetChildIndex(this.lblPersonalization, 0);
            this.Controls.SetChildIndex(this.lblWebEvents, 0);
            this.Controls.SetChildIndex(this.lblProfile, 0);
            this.Controls.SetChildIndex(this.lblRoles, 0);
            this.Controls.SetChildIndex(this.lblMembership, 0);
            this.Controls.SetChildIndex(this.chkRmvRol, 0);
            this.Controls.SetChildIndex(this.chkRmvPer, 0);
            this.Controls.SetChildIndex(this.chkRmvWbe, 0);
            this.Controls.SetChildIndex(this.chkRmvMem, 0);
            this.Controls.SetChildIndex(this.chkRmvPro, 0);
            this.Controls.SetChildIndex(this.lblPreserve, 0);
            this.Controls.SetChildIndex(this.lblRemove, 0);
            this.Controls.SetChildIndex(this.chkAddRol, 0);
            this.Controls.SetChildIndex(this.chkAddPro, 0);
            this.Controls.SetChildIndex(this.chkAddWbe, 0);
            this.Controls.SetChildIndex(this.chkAddPer, 0);
            this.Controls.SetChildIndex(this.chkPreserve, 0);
            this.Controls.SetChildIndex(this.lblAdd, 0);
            this.Controls.SetChildIndex(this.chkAddMem, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.lblFlagRol, 0);
            this.Controls.SetChildIndex(this.lblFlagMem, 0);
            this.Controls.SetChildIndex(this.lblFlagPro, 0);
            this.Controls.SetChildIndex(this.lblFlagPer, 0);
            this.Controls.SetChildIndex(this.lblFlagWbe, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
