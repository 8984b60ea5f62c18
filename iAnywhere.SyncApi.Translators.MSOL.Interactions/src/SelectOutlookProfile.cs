/*
 * Dialog that lists the Outlook profiles from MSOLGeneralProvider, preselects the default one and,
 * on OK, asks MSOLProfileProvider for the active sync profile to switch to the chosen name. The
 * dialog closes with OK only when that change returns 0; otherwise it shows
 * SyncAPI.Error.Description and stays open.
 */
using System;
using System.Windows.Forms;

namespace iAnywhere.SyncApi.Translators.MSOL.Interactions
{
    /// <summary>
    /// Lets the user pick another Outlook profile for the Outlook contracts of the active profile.
    /// OK means the profile was changed (the folder dialog then reloads).
    /// </summary>
    public class SelectOutlookProfile : System.Windows.Forms.Form
    {
        private ListBox listBoxProfiles;
        private Button okButton;
        private Button cancelButton;

        public SelectOutlookProfile()
        {
            InitializeComponent();
            MSOLGeneralProvider general = new MSOLGeneralProvider();
            foreach (string profile in general.GetOutlookProfiles())
            {
                listBoxProfiles.Items.Add(profile);
            }
            // If the default is not among the listed profiles, nothing ends up selected.
            listBoxProfiles.SelectedItem = general.GetDefaultOutlookProfile();
        }

        private void InitializeComponent()
        {
            this.listBoxProfiles = new ListBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            this.listBoxProfiles.Location = new System.Drawing.Point(12, 12);
            this.listBoxProfiles.Size = new System.Drawing.Size(260, 95);
            this.okButton.Location = new System.Drawing.Point(116, 116);
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(197, 116);
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.Text = "Cancel";
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(284, 151);
            this.Controls.Add(this.listBoxProfiles);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select Outlook Profile";
            this.ResumeLayout(false);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // With nothing selected, OK does nothing and the dialog stays open.
            if (listBoxProfiles.SelectedItem == null)
            {
                return;
            }
            MSOLProfileProvider profileProvider = new MSOLProfileProvider(SyncAPI.ActiveProfile.Id);
            // Any nonzero return is treated as failure, and its text is read from SyncAPI.Error.
            if (profileProvider.ChangeOutlookProfileName(listBoxProfiles.SelectedItem.ToString()) != 0)
            {
                MessageBox.Show(this, SyncAPI.Error.Description);
                return;
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
