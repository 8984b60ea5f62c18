/*
 * Two modal configuration dialogs for the translator. DataSources shows the current database
 * settings read from an LtNts4DatasourceProvider, fills a server combo box, reloads the database
 * list whenever the chosen server changes, and on OK validates and saves the chosen server and
 * filename through the same provider. Password gathers a password and a save flag through data
 * binding and, unless told not to, writes them to the general preferences on OK. For both forms
 * the caller constructs the dialog and then calls InvokeInteraction, which fills the fields before
 * showing the form modally.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Configuration;
using System.Collections.Generic;

namespace iAnywhere.SyncApi.Translators.LtNts4.Interactions
{
    /// <summary>
    /// Dialog for choosing the server and database file; the datasource provider supplies the
    /// current values and the server and database lists, and stores the final choice.
    /// </summary>
    public class DataSources : System.Windows.Forms.Form
    {

        /// <summary>
        /// Created in the constructor from the profile, contract and app ids, and used by every
        /// handler for reading, validating and saving.
        /// </summary>
        private LtNts4DatasourceProvider _ltNts4DatasourceProvider;
        private LtNts4GeneralProvider _ltNts4GeneralProvider;
        /// <summary>
        /// Set by InvokeInteraction: true when the provider has no display name, in which case the
        /// dialog is never shown.
        /// </summary>
        private bool initializationFailed;

        #region  WINFORM DESIGNER GENERATED CODE 
        public DataSources(int profileId, int contractId, int appId)
            : base()
        {

            //This call is required by the Win Form Designer.
            InitializeComponent();

            // Processes pending window messages once the controls are built, before the provider
            // is created.
            System.Windows.Forms.Application.DoEvents();


            // Initialize certain variables internally.
            _ltNts4DatasourceProvider = new LtNts4DatasourceProvider(profileId, contractId, appId);

            // The general provider is reached through the contract and profile providers and cast
            // to the concrete type; a provider of another type makes this cast throw
            // InvalidCastException.
            _ltNts4GeneralProvider = (LtNts4GeneralProvider)_ltNts4DatasourceProvider.ContractProvider.ProfileProvider.GeneralProvider;

        }

        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        //Required by the Win Form Designer
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.Label Label1;
        internal System.Windows.Forms.Button okButton;
        internal System.Windows.Forms.Button cancelButton;
        internal System.Windows.Forms.Label DisplayTxt;
        internal System.Windows.Forms.Label Server;
        internal System.Windows.Forms.Label DbFilename;
        internal System.Windows.Forms.Label DbTitle;
        internal System.Windows.Forms.Label ServerTxt;
        internal System.Windows.Forms.Label DbFilenameTxt;
        internal System.Windows.Forms.Label DbTitleTxt;
        internal System.Windows.Forms.Label AvailableServers;
        internal System.Windows.Forms.Label Databases;
        /// <summary>
        /// Holds ListViewItem objects whose Text is the database title and whose Name is its
        /// filename.
        /// </summary>
        internal System.Windows.Forms.ListBox DataBaseListBox;
        internal System.Windows.Forms.ComboBox cboServers;
        internal System.Windows.Forms.Button cmdBrowse;
        /// <summary>
        /// Filename typed or browsed by the user; okButton_Click uses it only when no list entry is
        /// selected.
        /// </summary>
        internal System.Windows.Forms.TextBox txtFilePath;
        internal System.Windows.Forms.GroupBox gbxCurrentSettings;
        internal System.Windows.Forms.Label Label2;
        internal System.Windows.Forms.OpenFileDialog ofdFilename;

        //Required by the Win Form Designer
        //Do not modify it using the code editor.
        private void InitializeComponent()
        {
            this.Label1 = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.DisplayTxt = new System.Windows.Forms.Label();
            this.Server = new System.Windows.Forms.Label();
            this.DbFilename = new System.Windows.Forms.Label();
            this.DbTitle = new System.Windows.Forms.Label();
            this.ServerTxt = new System.Windows.Forms.Label();
            this.DbFilenameTxt = new System.Windows.Forms.Label();
            this.DbTitleTxt = new System.Windows.Forms.Label();
            this.AvailableServers = new System.Windows.Forms.Label();
            this.Databases = new System.Windows.Forms.Label();
            this.DataBaseListBox = new System.Windows.Forms.ListBox();
            this.cboServers = new System.Windows.Forms.ComboBox();
            this.cmdBrowse = new System.Windows.Forms.Button();
            this.txtFilePath = new System.Windows.Forms.TextBox();
            this.gbxCurrentSettings = new System.Windows.Forms.GroupBox();
            this.Label2 = new System.Windows.Forms.Label();
            this.ofdFilename = new System.Windows.Forms.OpenFileDialog();
            this.gbxCurrentSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.Location = new System.Drawing.Point(6, 16);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(78, 13);
            this.Label1.TabIndex = 0;
            this.Label1.Text = "Setting display:";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(266, 186);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(266, 218);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // DisplayTxt
            // 
            this.DisplayTxt.Location = new System.Drawing.Point(87, 16);
            this.DisplayTxt.Name = "DisplayTxt";
            this.DisplayTxt.Size = new System.Drawing.Size(230, 27);
            this.DisplayTxt.TabIndex = 4;
            this.DisplayTxt.Text = "Label2";
            // 
            // Server
            // 
            this.Server.AutoSize = true;
            this.Server.Location = new System.Drawing.Point(6, 52);
            this.Server.Name = "Server";
            this.Server.Size = new System.Drawing.Size(72, 13);
            this.Server.TabIndex = 5;
            this.Server.Text = "Notes Server:";
            // 
            // DbFilename
            // 
            this.DbFilename.AutoSize = true;
            this.DbFilename.Location = new System.Drawing.Point(6, 79);
            this.DbFilename.Name = "DbFilename";
            this.DbFilename.Size = new System.Drawing.Size(70, 13);
            this.DbFilename.TabIndex = 6;
            this.DbFilename.Text = "DB Filename:";
            // 
            // DbTitle
            // 
            this.DbTitle.AutoSize = true;
            this.DbTitle.Location = new System.Drawing.Point(6, 124);
            this.DbTitle.Name = "DbTitle";
            this.DbTitle.Size = new System.Drawing.Size(48, 13);
            this.DbTitle.TabIndex = 7;
            this.DbTitle.Text = "DB Title:";
            // 
            // ServerTxt
            // 
            this.ServerTxt.AutoSize = true;
            this.ServerTxt.Location = new System.Drawing.Point(87, 52);
            this.ServerTxt.Name = "ServerTxt";
            this.ServerTxt.Size = new System.Drawing.Size(69, 13);
            this.ServerTxt.TabIndex = 8;
            this.ServerTxt.Text = "Server Name";
            // 
            // DbFilenameTxt
            // 
            this.DbFilenameTxt.AutoSize = true;
            this.DbFilenameTxt.Location = new System.Drawing.Point(87, 79);
            this.DbFilenameTxt.MaximumSize = new System.Drawing.Size(250, 50);
            this.DbFilenameTxt.Name = "DbFilenameTxt";
            this.DbFilenameTxt.Size = new System.Drawing.Size(49, 13);
            this.DbFilenameTxt.TabIndex = 9;
            this.DbFilenameTxt.Text = "Filename";
            // 
            // DbTitleTxt
            // 
            this.DbTitleTxt.AutoSize = true;
            this.DbTitleTxt.Location = new System.Drawing.Point(87, 124);
            this.DbTitleTxt.Name = "DbTitleTxt";
            this.DbTitleTxt.Size = new System.Drawing.Size(27, 13);
            this.DbTitleTxt.TabIndex = 10;
            this.DbTitleTxt.Text = "Title";
            // 
            // AvailableServers
            // 
            this.AvailableServers.AutoSize = true;
            this.AvailableServers.Location = new System.Drawing.Point(15, 170);
            this.AvailableServers.Name = "AvailableServers";
            this.AvailableServers.Size = new System.Drawing.Size(92, 13);
            this.AvailableServers.TabIndex = 12;
            this.AvailableServers.Text = "Available Servers:";
            // 
            // Databases
            // 
            this.Databases.AutoSize = true;
            this.Databases.Location = new System.Drawing.Point(15, 215);
            this.Databases.Name = "Databases";
            this.Databases.Size = new System.Drawing.Size(61, 13);
            this.Databases.TabIndex = 13;
            this.Databases.Text = "Databases:";
            // 
            // DataBaseListBox
            // 
            this.DataBaseListBox.FormattingEnabled = true;
            this.DataBaseListBox.Location = new System.Drawing.Point(18, 231);
            this.DataBaseListBox.Name = "DataBaseListBox";
            this.DataBaseListBox.Size = new System.Drawing.Size(242, 95);
            this.DataBaseListBox.TabIndex = 14;
            this.DataBaseListBox.SelectedIndexChanged += new System.EventHandler(this.DataBaseListBox_SelectedIndexChanged);
            // 
            // cboServers
            // 
            this.cboServers.FormattingEnabled = true;
            this.cboServers.Location = new System.Drawing.Point(18, 186);
            this.cboServers.Name = "cboServers";
            this.cboServers.Size = new System.Drawing.Size(242, 21);
            this.cboServers.TabIndex = 15;
            this.cboServers.SelectedIndexChanged += new System.EventHandler(this.cboServers_SelectedIndexChanged);
            // 
            // cmdBrowse
            // 
            this.cmdBrowse.Location = new System.Drawing.Point(266, 351);
            this.cmdBrowse.Name = "cmdBrowse";
            this.cmdBrowse.Size = new System.Drawing.Size(75, 23);
            this.cmdBrowse.TabIndex = 16;
            this.cmdBrowse.Text = "&Browse...";
            this.cmdBrowse.UseVisualStyleBackColor = true;
            this.cmdBrowse.Click += new System.EventHandler(this.cmdBrowse_Click);
            // 
            // txtFilePath
            // 
            this.txtFilePath.Location = new System.Drawing.Point(18, 353);
            this.txtFilePath.Name = "txtFilePath";
            this.txtFilePath.Size = new System.Drawing.Size(242, 20);
            this.txtFilePath.TabIndex = 17;
            // 
            // gbxCurrentSettings
            // 
            this.gbxCurrentSettings.Controls.Add(this.Label1);
            this.gbxCurrentSettings.Controls.Add(this.DisplayTxt);
            this.gbxCurrentSettings.Controls.Add(this.Server);
            this.gbxCurrentSettings.Controls.Add(this.DbFilename);
            this.gbxCurrentSettings.Controls.Add(this.DbTitle);
            this.gbxCurrentSettings.Controls.Add(this.ServerTxt);
            this.gbxCurrentSettings.Controls.Add(this.DbFilenameTxt);
            this.gbxCurrentSettings.Controls.Add(this.DbTitleTxt);
            this.gbxCurrentSettings.Location = new System.Drawing.Point(18, 7);
            this.gbxCurrentSettings.Name = "gbxCurrentSettings";
            this.gbxCurrentSettings.Size = new System.Drawing.Size(323, 152);
            this.gbxCurrentSettings.TabIndex = 18;
            this.gbxCurrentSettings.TabStop = false;
            this.gbxCurrentSettings.Text = "Current Settings";
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.Location = new System.Drawing.Point(15, 337);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(52, 13);
            this.Label2.TabIndex = 19;
            this.Label2.Text = "Filename:";
            // 
            // ofdFilename
            // 
            this.ofdFilename.FileName = "OpenFileDialog1";
            // 
            // DataSources
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(360, 391);
            this.ControlBox = false;
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.gbxCurrentSettings);
            this.Controls.Add(this.txtFilePath);
            this.Controls.Add(this.cmdBrowse);
            this.Controls.Add(this.cboServers);
            this.Controls.Add(this.DataBaseListBox);
            this.Controls.Add(this.Databases);
            this.Controls.Add(this.AvailableServers);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataSources";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Database";
            this.gbxCurrentSettings.ResumeLayout(false);
            this.gbxCurrentSettings.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        //**********************************************
        //*
        //*	InvokeInteraction
        //*
        //**********************************************
        public DialogResult InvokeInteraction(Form parentForm)
        {
            // populate the fields
            bool savePassword = _ltNts4GeneralProvider.SavePassword;
            if (savePassword)
            {
                string passwordToTry = _ltNts4GeneralProvider.Password;
            }
            else
            {
                string passwordToTry = _ltNts4GeneralProvider.ActivePassword;
            }

            // An empty display name is the only failure check here; it makes the method return
            // Cancel without showing the form or loading servers.
            this.DisplayTxt.Text = _ltNts4DatasourceProvider.DatabaseDisplayName;

            if (this.DisplayTxt.Text.Length == 0)
                initializationFailed = true;
            else
            {
                initializationFailed = false;
                this.ServerTxt.Text = _ltNts4DatasourceProvider.Server;
                this.DbFilenameTxt.Text = _ltNts4DatasourceProvider.DatabaseFilename;
                this.DbTitleTxt.Text = _ltNts4DatasourceProvider.DatabaseTitle;

                // Runs before ShowDialog, so the server list and the database list for the current
                // server are already filled when the form appears.
                LoadServers();
            }

            if (initializationFailed)
                return DialogResult.Cancel;
            else
                return ShowDialog(parentForm);
        }


        //**********************************************
        //*
        //*	Button Handlers
        //*
        //**********************************************

        private void okButton_Click(System.Object sender, System.EventArgs e)
        {
            // The list holds ListViewItem objects, so the selected entry is cast back to read its
            // Name.
            ListViewItem item = (ListViewItem)this.DataBaseListBox.SelectedItem;

            string dbfilename;
            string server = "";

            // A selected list entry takes priority: with one selected, any text in txtFilePath is
            // ignored, even text picked through Browse.
            if (item == null)
            {
                // if no item is selected, then take the user entered value
                dbfilename = this.txtFilePath.Text;
            }
            else
            {
                // get the selected filename and server
                dbfilename = item.Name;

                // With nothing selected in the combo box the server stays as the empty string set
                // above.
                if ((this.cboServers != null) && (this.cboServers.SelectedItem != null))
                {
                    server = this.cboServers.SelectedItem.ToString();
                }
            }

            // A return value of 0 counts as valid; only then are the preferences saved and the
            // form closed with OK.
            if (_ltNts4DatasourceProvider.ValidateDatabasePreferences(server, dbfilename) == 0)
            {
                _ltNts4DatasourceProvider.SaveDatabasePreferences();

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {

                // On failure the dialog stays open and shows the provider's last error text so the
                // user can pick again.
                MessageBox.Show(this, SyncAPI.Error.Description);
            }
        }

        //**********************************************
        //*
        //* CancelButton handlers
        //*
        //**********************************************

        private void cancelButton_Click(System.Object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void cboServers_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Reloads the database list for the newly chosen server; this also fires during
            // LoadServers when it preselects the current server.
            LoadDatabases(this.cboServers.SelectedItem.ToString());
        }



        //**********************************************
        //*
        //*	LoadServers
        //*
        //**********************************************
        private void LoadServers()
        {
            ArrayList serverList = _ltNts4DatasourceProvider.GetServerList();

            // A null or empty list shows an error and returns, leaving the combo empty so no
            // database list is loaded.
            if ((serverList == null) || (serverList.Count < 1))
            {
                MessageBox.Show(this, "Configuration Error - LoadServers - GetAvailableDataSources failed.");
                return;
            }

            for (int i = 0; i < serverList.Count; i++)
            {
                this.cboServers.Items.Add(serverList[i]);
            }

            // Selecting the current server by its text raises SelectedIndexChanged when a matching
            // item exists, which calls LoadDatabases; with no match nothing is selected and the
            // database list stays empty.
            cboServers.SelectedItem = ServerTxt.Text;
        }

        //**********************************************
        //*
        //*	LoadDatabases(server)
        //*
        //**********************************************
        private void LoadDatabases(string serverName)
        {

            ListViewItem item = null;
            // The wait cursor is reset on both the early-return path and the normal end.
            this.Cursor = Cursors.WaitCursor;
            // Cleared first so that switching servers replaces the list rather than appending to
            // it.
            this.DataBaseListBox.Items.Clear();

            Dictionary<string, string> databaseList = _ltNts4DatasourceProvider.GetDatabaseList(serverName);

            if ((databaseList == null) || (databaseList.Count < 1))
            {
                this.Cursor = Cursors.Default;
                MessageBox.Show(this, "Configuration Error - LoadDatabases - GetAvailableDataSources found no servers.");
                return;
            }

            // Keys are filenames and values are titles; each item shows the title and keeps the
            // filename in Name.
            foreach (string dbFilename in databaseList.Keys)
            {
                item = new ListViewItem(databaseList[dbFilename]);
                item.Name = dbFilename;
                this.DataBaseListBox.Items.Add(item);

                // Preselects the entry whose title matches the current settings, which through
                // DataBaseListBox_SelectedIndexChanged copies its filename into txtFilePath; if
                // several titles match, the last one stays selected.
                if (item.Text == DbTitleTxt.Text)
                {
                    DataBaseListBox.SelectedItem = item;
                }
            }
            this.Cursor = Cursors.Default;
        }

        //**********************************************
        //*
        //*	DataBaseListBox_SelectedIndexChanged
        //*
        //**********************************************
        private void DataBaseListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {

            // Keeps the filename box in step with the list; a cleared selection leaves the
            // previous text in place.
            ListViewItem item = (ListViewItem)this.DataBaseListBox.SelectedItem;
            if (item != null)
                this.txtFilePath.Text = item.Name;
        }

        private void cmdBrowse_Click(object sender, System.EventArgs e)
        {

            // The file dialog opens in the provider's data directory with its filter, starting
            // from the current text; only an OK result replaces txtFilePath.
            this.ofdFilename.InitialDirectory = _ltNts4DatasourceProvider.DataDirectory;
            this.ofdFilename.Filter = _ltNts4DatasourceProvider.BrowseDialogFilter;
            this.ofdFilename.FileName = this.txtFilePath.Text;

            if (this.ofdFilename.ShowDialog(this) == DialogResult.OK)
                this.txtFilePath.Text = this.ofdFilename.FileName;
        }

    } //***   PUBLIC CLASS DataSources   ***
} //namespace

namespace iAnywhere.SyncApi.Translators.LtNts4.Interactions
{
    /// <summary>Summary description for Password.</summary>
    public class Password : System.Windows.Forms.Form
    {
        PreferencesManager preferencesManager;

        private PasswordDialogParameters passwordDialogParameters;
        private PasswordDialogData passwordDialogData;

        /// <summary>
        /// Immutable holder for the options passed to the password dialog; it currently carries
        /// only the flag that shows the wrong-password message.
        /// </summary>
        private class PasswordDialogParameters
        {
            private bool showWrongPasswordPrompt;
            public PasswordDialogParameters(bool showWrongPasswordPrompt)
            {
                this.showWrongPasswordPrompt = showWrongPasswordPrompt;
            }
            public bool ShowWrongPasswordPrompt
            {
                get
                {
                    return showWrongPasswordPrompt;
                }
            }
        }

        #region FormDesigner code

        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label wrongPasswordText;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.CheckBox savePasswordCheckBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        /// <summary>Clean up any resources being used.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.wrongPasswordText = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.savePasswordCheckBox = new System.Windows.Forms.CheckBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // wrongPasswordText
            // 
            this.wrongPasswordText.Location = new System.Drawing.Point(13, 13);
            this.wrongPasswordText.Name = "wrongPasswordText";
            this.wrongPasswordText.Size = new System.Drawing.Size(261, 29);
            this.wrongPasswordText.TabIndex = 0;
            this.wrongPasswordText.Text = "Wrong password.  (Passwords are case sensitive - be sure to use correct upper and" +
                " lower case.)";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 49);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Notes ID &password:";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(176, 47);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(98, 20);
            this.passwordTextBox.TabIndex = 2;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // savePasswordCheckBox
            // 
            this.savePasswordCheckBox.AutoSize = true;
            this.savePasswordCheckBox.Location = new System.Drawing.Point(16, 78);
            this.savePasswordCheckBox.Name = "savePasswordCheckBox";
            this.savePasswordCheckBox.Size = new System.Drawing.Size(99, 17);
            this.savePasswordCheckBox.TabIndex = 3;
            this.savePasswordCheckBox.Text = "&Save password";
            this.savePasswordCheckBox.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(53, 106);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "&OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(159, 106);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "&Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // Password
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(286, 141);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.savePasswordCheckBox);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.wrongPasswordText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Password";
            this.ShowInTaskbar = false;
            this.Text = "Notes Password";
            this.Load += new System.EventHandler(this.Password_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion

        /// <summary>
        /// The flag decides whether the wrong-password warning label is visible for this instance.
        /// </summary>
        public Password(bool showWrongPasswordPrompt)
        {

            InitializeComponent();
            SaveCredentials = true;

            // The preferences manager comes from the shared SyncObject instance and is used only
            // when credentials are saved after OK.
            this.preferencesManager = SyncObject.Instance.GetPreferencesManager();
            // Currently passing in showWrongPasswordPrompt, but there may 
            // be more parameters that need to be passed to this dialog
            // in the future.
            passwordDialogParameters = new PasswordDialogParameters(showWrongPasswordPrompt);
            this.wrongPasswordText.Visible = passwordDialogParameters.ShowWrongPasswordPrompt;
        }

        /// <summary>
        /// When true, a successful InvokeInteraction writes the results to the preferences;
        /// DoNotSaveCredentials turns this off for the next call only.
        /// </summary>
        bool SaveCredentials = true;
        public void DoNotSaveCredentials()
        {
            SaveCredentials = false;
        }

        //*********************************************
        //*
        //*	InvokeInteraction
        //*
        //**********************************************
        public DialogResult InvokeInteraction(Form parent,
                                            ref bool savePassword,
                                            ref string userId,
                                            ref string password)
        {
            // Initialize the rendezvous data for this form.
            passwordDialogData = new PasswordDialogData(
                password,
                savePassword
                );

            // After the form closes the results are read from passwordDialogData rather than the
            // controls, so these bindings carry the typed password and checkbox state out; they
            // must be set before ShowDialog.
            SimpleDataBinder.BindField(this.passwordTextBox, "Text", passwordDialogData, "Password");
            SimpleDataBinder.BindField(this.savePasswordCheckBox, "Checked", passwordDialogData, "SavePassword");

            DialogResult result = ShowDialog(parent);

            // The ref arguments are updated only on OK; on Cancel the caller keeps its original
            // values.
            if (result == DialogResult.OK)
            {
                savePassword = passwordDialogData.SavePassword;
                password = passwordDialogData.Password;

                // The two password slots are kept exclusive: with savePassword true, Password
                // holds the password and ActivePassword is emptied; with it false, Password is
                // emptied and ActivePassword holds the password.
                if (SaveCredentials)
                {
                    preferencesManager.SetGeneralBool(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.SavePassword, savePassword, false);
                    if (savePassword)
                    {
                        preferencesManager.SetGeneralEncryptedText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.Password, password);
                        preferencesManager.SetGeneralEncryptedText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.ActivePassword, "");
                    }
                    else
                    {
                        preferencesManager.SetGeneralEncryptedText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.Password, "");
                        preferencesManager.SetGeneralEncryptedText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.ActivePassword, password);
                    }
                    // Persists all of the general settings written above in one call.
                    preferencesManager.Save(TransConsts.TranslatorShortName);
                }
            }
            // Reset on every return, including Cancel, so DoNotSaveCredentials affects only a
            // single invocation.
            SaveCredentials = true;
            return result;

        }

        private void Password_Load(object sender, EventArgs e)
        {
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            // Setting DialogResult closes the modal form and makes ShowDialog in InvokeInteraction
            // return OK.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

    }
}
