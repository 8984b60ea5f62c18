/*
 * Modal dialog that shows the NotesINIFilename preference read through LtNts4GeneralProvider, lets
 * the user type or browse for a file, and writes the text back only on OK. InvokeInteraction is
 * the way to show it, since it sets the browse filter and the starting text before ShowDialog.
 * Cancel closes without touching the preference.
 */
using System;
using System.Windows.Forms;

namespace iAnywhere.SyncApi.Translators.LtNts4.Interactions
{
    /// <summary>
    /// Asks for the location of the Notes INI file; OK stores it as the NotesINIFilename preference.
    /// </summary>
    public class IniLocation : System.Windows.Forms.Form
    {
        private LtNts4GeneralProvider _ltNts4GeneralProvider;
        private Label iniFilenamePrompt;
        private TextBox iniFilenameEdt;
        private Button iniFileBrowseBtn;
        private Button okButton;
        private Button cancelButton;
        private OpenFileDialog ofdFilename;

        public IniLocation()
        {
            InitializeComponent();
            // One provider per dialog, used both to read the starting value and to store the
            // result.
            _ltNts4GeneralProvider = new LtNts4GeneralProvider();
        }

        public DialogResult InvokeInteraction(Form parent, string filter)
        {
            this.ofdFilename.Filter = filter;
            this.iniFilenameEdt.Text = _ltNts4GeneralProvider.NotesINIFilename;
            return ShowDialog(parent);
        }

        private void InitializeComponent()
        {
            this.iniFilenamePrompt = new Label();
            this.iniFilenameEdt = new TextBox();
            this.iniFileBrowseBtn = new Button();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.ofdFilename = new OpenFileDialog();
            this.SuspendLayout();
            this.iniFilenamePrompt.AutoSize = true;
            this.iniFilenamePrompt.Location = new System.Drawing.Point(12, 16);
            this.iniFilenamePrompt.Text = "Notes &INI filename:";
            this.iniFilenameEdt.Location = new System.Drawing.Point(125, 12);
            this.iniFilenameEdt.Size = new System.Drawing.Size(218, 20);
            this.iniFileBrowseBtn.Location = new System.Drawing.Point(349, 11);
            this.iniFileBrowseBtn.Size = new System.Drawing.Size(75, 23);
            this.iniFileBrowseBtn.Text = "&Browse...";
            this.iniFileBrowseBtn.Click += new EventHandler(this.iniFileBrowseBtn_Click);
            this.okButton.Location = new System.Drawing.Point(268, 48);
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Text = "&OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(349, 48);
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.Text = "&Cancel";
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(436, 83);
            this.Controls.Add(this.iniFilenamePrompt);
            this.Controls.Add(this.iniFilenameEdt);
            this.Controls.Add(this.iniFileBrowseBtn);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Notes INI Location";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void iniFileBrowseBtn_Click(object sender, EventArgs e)
        {
            // The browser opens at the typed name; cancelling it leaves the text box unchanged.
            this.ofdFilename.FileName = this.iniFilenameEdt.Text;
            if (this.ofdFilename.ShowDialog(this) == DialogResult.OK)
                this.iniFilenameEdt.Text = this.ofdFilename.FileName;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Stored exactly as typed, with no check that the file exists; an empty box stores an
            // empty name.
            _ltNts4GeneralProvider.NotesINIFilename = this.iniFilenameEdt.Text;
            this.DialogResult = DialogResult.OK;
        }
    }
}
