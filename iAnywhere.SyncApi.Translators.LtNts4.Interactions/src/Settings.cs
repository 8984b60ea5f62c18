/*
 * Shows a modal settings dialog for this translator and moves its values between the shared
 * preferences store and the form's controls. InvokeInteraction fills the entry-type list from
 * translator strings, binds the text boxes and check boxes to a SettingsFormData object, loads
 * stored values into that object, and on OK writes them back and saves. The calendar entry type is
 * written separately by the OK click handler, which runs before ShowDialog returns, so the same
 * Save persists it. The browse and password buttons open child dialogs and copy their results into
 * the same SettingsFormData. Both handlers rely on fields that only InvokeInteraction sets, so the
 * form must be shown through it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using iAnywhere.SyncApi;

namespace iAnywhere.SyncApi.Translators.LtNts4.Interactions
{
	public class Settings : System.Windows.Forms.Form
	{
        /// <summary>
        /// The values 0 to 4 follow the same order as the strings put into the entry-type combo box
        /// in InvokeInteraction. A stored index therefore lines up with a member here; for example,
        /// index 2 is elnEvent.
        /// </summary>
        enum eLNAPPTTYPE
        {
          elnAppointment = 0,
          elnAnniversary,
          elnEvent,
          elnInvitation,
          elnReminder
        };

		private System.Windows.Forms.Button iniFileBrowseBtn;
		private System.Windows.Forms.Button passwordChangeBtn;
        private System.Windows.Forms.TextBox iniFilenameEdt;
        private System.Windows.Forms.TextBox passwordEdt;
    private System.Windows.Forms.ComboBox calendarEntryTypeComboBox;
    private System.Windows.Forms.CheckBox decryptEmailCheckBox;
    private System.Windows.Forms.CheckBox syncSharedCalendarsCheckBox;


      /// <summary>
      /// The three ids are passed unchanged to every GetStringValueFromTranslator call that fetches
      /// the dialog's display strings.
      /// </summary>
      private int profileId;
      private int contractId;
      private int appId;

      private PreferencesManager preferencesManager;

      /// <summary>
      /// Both objects are created anew on each InvokeInteraction call and stay null until then. The
      /// browse and password handlers write into settingsFormData, so they need that call to have
      /// run first.
      /// </summary>
      private SettingsFormParameters settingsFormParameters;
      private SettingsFormData settingsFormData;

      private System.Windows.Forms.Button okButton;
      private System.Windows.Forms.Button cancelButton;
      private System.Windows.Forms.Button helpButton;
      /// <summary>
      /// Set in InvokeInteraction, then reused by the browse handler as the file dialog filter.
      /// </summary>
      string iniFileFilter;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Settings(int profileId, int contractId, int appId)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            this.profileId = profileId;
            this.contractId = contractId;
            this.appId = appId;

            // Fetched once here and shared by every method that reads or writes a preference.
            preferencesManager = SyncObject.Instance.GetPreferencesManager();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        public DialogResult InvokeInteraction(Form parent) {
          string appStr = SyncObject.Instance.GetStringValueFromTranslator(appId, contractId, profileId, StringIds.CalEntryTypeAppointment);
          string meetStr = SyncObject.Instance.GetStringValueFromTranslator(appId, contractId, profileId, StringIds.CalEntryTypeMeeting);
          string evntStr = SyncObject.Instance.GetStringValueFromTranslator(appId, contractId, profileId, StringIds.CalEntryTypeAllDayEvent);
          string annvStr = SyncObject.Instance.GetStringValueFromTranslator(appId, contractId, profileId, StringIds.CalEntryTypeAnniversary);
          string remdStr = SyncObject.Instance.GetStringValueFromTranslator(appId, contractId, profileId, StringIds.CalEntryTypeReminder);

          // The array order matches eLNAPPTTYPE, so the stored integer is the combo index. Picking
          // the all-day event string, at index 2, stores 2.
          string[] calEntryTypes = {appStr, annvStr, evntStr, meetStr, remdStr};
          calendarEntryTypeComboBox.Items.AddRange(calEntryTypes);
          int pick = 0;
          // don't need to check return. If not found we'll take the default preset (a 0)
          preferencesManager.GetGeneralInteger(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.CalendarEntryType, ref pick);
          // The stored index is applied only after AddRange, because the list is empty before it.
          calendarEntryTypeComboBox.SelectedIndex = pick;

          iniFileFilter = SyncObject.Instance.GetStringValueFromTranslator(appId, contractId, profileId, StringIds.BrowseDialogFilter);
          settingsFormParameters = new SettingsFormParameters(iniFileFilter, false, calEntryTypes);
          settingsFormData = new SettingsFormData();

          // The values loaded below are written to settingsFormData, not to the controls. These
          // bindings are what connect the two.
          SimpleDataBinder.BindField(iniFilenameEdt, "Text",   settingsFormData, "IniFilePath");
          SimpleDataBinder.BindField(passwordEdt,    "Text",   settingsFormData, "Password");
          SimpleDataBinder.BindField(decryptEmailCheckBox, "Checked", settingsFormData, "DecryptEmail");
          SimpleDataBinder.BindField(syncSharedCalendarsCheckBox, "Checked", settingsFormData, "SyncSharedCalendars");

          // Each read below changes the data object only when its getter returns true. A missing
          // preference leaves the default in place: null for strings and false for the flags.
          string tstPassword = "";

          if (preferencesManager.GetGeneralEncryptedText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.Password,
                                                         ref tstPassword)) {
            settingsFormData.Password = tstPassword;
          }

          string tstIniFile = "";

          if (preferencesManager.GetGeneralText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.NotesINIFilename,
                                                ref tstIniFile)) {
            settingsFormData.IniFilePath = tstIniFile;
          }

          bool tstDecryptEmail = false;
          if (preferencesManager.GetGeneralBool(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.DecryptEmail,
                                                ref tstDecryptEmail)) {
            settingsFormData.DecryptEmail = tstDecryptEmail;
          }

          bool tstSyncShareCals = false;
          if (preferencesManager.GetGeneralBool(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.SyncSharedCalendars,
                                                ref tstSyncShareCals)) {
            settingsFormData.SyncSharedCalendars = tstSyncShareCals;
          }

          // ShowDialog blocks until OK or Cancel is pressed. On Cancel nothing is written to
          // preferences, though settingsFormData may still hold the user's edits.
          DialogResult ret = ShowDialog(parent);
          if (DialogResult.OK == ret) {
             // The calendar entry type was already stored by okButton_Click before ShowDialog
             // returned. The Save below therefore persists it together with these three values.
             preferencesManager.SetGeneralText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.NotesINIFilename,
                                               settingsFormData.IniFilePath, false);
             preferencesManager.SetGeneralBool(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.DecryptEmail,
                                               settingsFormData.DecryptEmail, false);
             preferencesManager.SetGeneralBool(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.SyncSharedCalendars,
                                               settingsFormData.SyncSharedCalendars, false);
             // setting password is done on the password change dialog - passwordChangeBtn_Click
             preferencesManager.Save(TransConsts.TranslatorShortName);
          }

          return ret;
        }

        /// <summary>
        /// Returns null before the first InvokeInteraction call. Afterwards it holds the dialog's
        /// values whether the user chose OK or Cancel.
        /// </summary>
        public SettingsFormData SettingsFormData
        {
          get
          {
            return settingsFormData;
          }
        }

      #region Windows Form Designer generated code
      /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      System.Windows.Forms.Label iniFilenamePrompt;
      System.Windows.Forms.Label passwordPrompt;
      System.Windows.Forms.Label calendarEntryTypePrompt;
      this.iniFileBrowseBtn = new System.Windows.Forms.Button();
      this.passwordChangeBtn = new System.Windows.Forms.Button();
      this.iniFilenameEdt = new System.Windows.Forms.TextBox();
      this.passwordEdt = new System.Windows.Forms.TextBox();
      this.calendarEntryTypeComboBox = new System.Windows.Forms.ComboBox();
      this.decryptEmailCheckBox = new System.Windows.Forms.CheckBox();
      this.syncSharedCalendarsCheckBox = new System.Windows.Forms.CheckBox();
      this.okButton = new System.Windows.Forms.Button();
      this.cancelButton = new System.Windows.Forms.Button();
      this.helpButton = new System.Windows.Forms.Button();
      iniFilenamePrompt = new System.Windows.Forms.Label();
      passwordPrompt = new System.Windows.Forms.Label();
      calendarEntryTypePrompt = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // iniFilenamePrompt
      // 
      iniFilenamePrompt.AutoSize = true;
      iniFilenamePrompt.Location = new System.Drawing.Point(12, 16);
      iniFilenamePrompt.Name = "iniFilenamePrompt";
      iniFilenamePrompt.Size = new System.Drawing.Size(97, 13);
      iniFilenamePrompt.TabIndex = 0;
      iniFilenamePrompt.Text = "Notes &INI filename:";
      // 
      // passwordPrompt
      // 
      passwordPrompt.AutoSize = true;
      passwordPrompt.Location = new System.Drawing.Point(12, 46);
      passwordPrompt.Name = "passwordPrompt";
      passwordPrompt.Size = new System.Drawing.Size(87, 13);
      passwordPrompt.TabIndex = 3;
      passwordPrompt.Text = "Notes &Password:";
      // 
      // calendarEntryTypePrompt
      // 
      calendarEntryTypePrompt.AutoSize = true;
      calendarEntryTypePrompt.Location = new System.Drawing.Point(12, 75);
      calendarEntryTypePrompt.Name = "calendarEntryTypePrompt";
      calendarEntryTypePrompt.Size = new System.Drawing.Size(291, 13);
      calendarEntryTypePrompt.TabIndex = 6;
      calendarEntryTypePrompt.Text = "&Entry type for new calendar items transferred to Lotus Notes:";
      // 
      // iniFileBrowseBtn
      // 
      this.iniFileBrowseBtn.Location = new System.Drawing.Point(383, 11);
      this.iniFileBrowseBtn.Name = "iniFileBrowseBtn";
      this.iniFileBrowseBtn.Size = new System.Drawing.Size(75, 23);
      this.iniFileBrowseBtn.TabIndex = 2;
      this.iniFileBrowseBtn.Text = "&Browse...";
      this.iniFileBrowseBtn.UseVisualStyleBackColor = true;
      this.iniFileBrowseBtn.Click += new System.EventHandler(this.iniFileBrowseBtn_Click);
      // 
      // passwordChangeBtn
      // 
      this.passwordChangeBtn.Location = new System.Drawing.Point(383, 41);
      this.passwordChangeBtn.Name = "passwordChangeBtn";
      this.passwordChangeBtn.Size = new System.Drawing.Size(75, 23);
      this.passwordChangeBtn.TabIndex = 5;
      this.passwordChangeBtn.Text = "&Change...";
      this.passwordChangeBtn.UseVisualStyleBackColor = true;
      this.passwordChangeBtn.Click += new System.EventHandler(this.passwordChangeBtn_Click);
      // 
      // iniFilenameEdt
      // 
      this.iniFilenameEdt.Location = new System.Drawing.Point(159, 11);
      this.iniFilenameEdt.Name = "iniFilenameEdt";
      this.iniFilenameEdt.Size = new System.Drawing.Size(218, 20);
      this.iniFilenameEdt.TabIndex = 1;
      // 
      // passwordEdt
      // 
      this.passwordEdt.Enabled = false;
      this.passwordEdt.Location = new System.Drawing.Point(159, 41);
      this.passwordEdt.Name = "passwordEdt";
      this.passwordEdt.Size = new System.Drawing.Size(218, 20);
      this.passwordEdt.TabIndex = 4;
      this.passwordEdt.UseSystemPasswordChar = true;
      // 
      // calendarEntryTypeComboBox
      // 
      this.calendarEntryTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.calendarEntryTypeComboBox.FormattingEnabled = true;
      this.calendarEntryTypeComboBox.Location = new System.Drawing.Point(342, 70);
      this.calendarEntryTypeComboBox.Name = "calendarEntryTypeComboBox";
      this.calendarEntryTypeComboBox.Size = new System.Drawing.Size(100, 21);
      this.calendarEntryTypeComboBox.TabIndex = 7;
      // 
      // decryptEmailCheckBox
      // 
      this.decryptEmailCheckBox.AutoSize = true;
      this.decryptEmailCheckBox.Location = new System.Drawing.Point(15, 107);
      this.decryptEmailCheckBox.Name = "decryptEmailCheckBox";
      this.decryptEmailCheckBox.Size = new System.Drawing.Size(305, 17);
      this.decryptEmailCheckBox.TabIndex = 8;
      this.decryptEmailCheckBox.Text = "&Decrypt Lotus Notes encrypted mail during synchronization.";
      this.decryptEmailCheckBox.UseVisualStyleBackColor = true;
      // 
      // syncSharedCalendarsCheckBox
      // 
      this.syncSharedCalendarsCheckBox.AutoSize = true;
      this.syncSharedCalendarsCheckBox.Location = new System.Drawing.Point(15, 135);
      this.syncSharedCalendarsCheckBox.Name = "syncSharedCalendarsCheckBox";
      this.syncSharedCalendarsCheckBox.Size = new System.Drawing.Size(171, 17);
      this.syncSharedCalendarsCheckBox.TabIndex = 9;
      this.syncSharedCalendarsCheckBox.Text = "&Synchronize shared calendars.";
      this.syncSharedCalendarsCheckBox.UseVisualStyleBackColor = true;
      // 
      // okButton
      // 
      this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.okButton.Location = new System.Drawing.Point(94, 162);
      this.okButton.Name = "okButton";
      this.okButton.Size = new System.Drawing.Size(75, 23);
      this.okButton.TabIndex = 10;
      this.okButton.Text = "&OK";
      this.okButton.UseVisualStyleBackColor = true;
      this.okButton.Click += new System.EventHandler(this.okButton_Click);
      // 
      // cancelButton
      // 
      this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancelButton.Location = new System.Drawing.Point(198, 162);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(75, 23);
      this.cancelButton.TabIndex = 11;
      this.cancelButton.Text = "&Cancel";
      this.cancelButton.UseVisualStyleBackColor = true;
      // 
      // helpButton
      // 
      this.helpButton.Location = new System.Drawing.Point(302, 162);
      this.helpButton.Name = "helpButton";
      this.helpButton.Size = new System.Drawing.Size(75, 23);
      this.helpButton.TabIndex = 12;
      this.helpButton.Text = "&Help";
      this.helpButton.UseVisualStyleBackColor = true;
      // 
      // Settings
      // 
      this.AcceptButton = this.okButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cancelButton;
      this.ClientSize = new System.Drawing.Size(470, 197);
      this.ControlBox = false;
      this.Controls.Add(this.helpButton);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.syncSharedCalendarsCheckBox);
      this.Controls.Add(this.decryptEmailCheckBox);
      this.Controls.Add(calendarEntryTypePrompt);
      this.Controls.Add(this.calendarEntryTypeComboBox);
      this.Controls.Add(passwordPrompt);
      this.Controls.Add(this.passwordEdt);
      this.Controls.Add(this.iniFilenameEdt);
      this.Controls.Add(this.passwordChangeBtn);
      this.Controls.Add(this.iniFileBrowseBtn);
      this.Controls.Add(iniFilenamePrompt);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Name = "Settings";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "Notes Settings";
      this.ResumeLayout(false);
      this.PerformLayout();

		}
		#endregion

     /// <summary>
     /// Opens the INI locator using the filter set by InvokeInteraction. On OK the path is read
     /// back from preferences rather than from the dialog, so if no path is stored the field
     /// becomes an empty string.
     /// </summary>
     private void iniFileBrowseBtn_Click(object sender, System.EventArgs e) {
            IniLocation iniLoc = new IniLocation();
            DialogResult ret = iniLoc.InvokeInteraction(this, iniFileFilter);
            if (DialogResult.OK == ret) {
               string tstIniFile = "";
               preferencesManager.GetGeneralText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.NotesINIFilename,
                                                    ref tstIniFile);
                 settingsFormData.IniFilePath = tstIniFile;
            }
        }

        /// <summary>
        /// The stored SavePassword flag and password seed the password dialog, while the server
        /// argument starts empty.
        /// </summary>
        private void passwordChangeBtn_Click(object sender, System.EventArgs e) {
            Password pass = new Password(false);
            bool tstSavePass = false;
            preferencesManager.GetGeneralBool(TransConsts.TranslatorShortName, 
                                              LtNts4GeneralPreferencesXpaths.SavePassword,
                                              ref tstSavePass);
            string tstServer = "";
            string tstPassword = "";

            // This reads the password with GetGeneralEncryptedText, as InvokeInteraction does.
            preferencesManager.GetGeneralEncryptedText(TransConsts.TranslatorShortName,
                                              LtNts4GeneralPreferencesXpaths.Password,
                                              ref tstPassword);

            DialogResult ret = pass.InvokeInteraction(this, ref tstSavePass, ref tstServer, ref tstPassword);
            if (DialogResult.OK == ret) {
               // passwordEdt is disabled, so this handler is the only way its text changes. Both
               // the data object and the box are set here.
               settingsFormData.Password = tstPassword;
               passwordEdt.Text = tstPassword;
            }
            // This sits outside the OK check, so it also runs after Cancel and passes back
            // whatever flag the dialog left.
            settingsFormData.SavePassword = tstSavePass;
        }

        /// <summary>
        /// Runs when OK is clicked or Enter is pressed through AcceptButton, before the dialog
        /// closes. The index 0 to 4 is stored as is, and there is no Save here, so
        /// InvokeInteraction's Save writes it out.
        /// </summary>
        private void okButton_Click(object sender, System.EventArgs e) {
          preferencesManager.SetGeneralInteger(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.CalendarEntryType,
                                               calendarEntryTypeComboBox.SelectedIndex, false);
        }
	}

    /// <summary>
    /// Read-only holder of values fixed when the dialog opens: the browse filter, a flag for the
    /// shared-calendars control, and the entry-type display strings in combo order.
    /// </summary>
    public class SettingsFormParameters
    {
      private string iniBrowseMask;
      private bool enableSharedCalendarsControl;
      private string[] calendarEntryTypes;

      public SettingsFormParameters(string iniBrowseMask, bool enableSharedCalendarsControl, string[] calendarEntryTypes) {
        this.iniBrowseMask = iniBrowseMask;
        this.enableSharedCalendarsControl = enableSharedCalendarsControl;
        this.calendarEntryTypes = calendarEntryTypes;
      }

      public string IniBrowseMask
      {
        get
        {
          return iniBrowseMask;
        }
      }

      public bool EnableSharedCalendarsControl
      {
        get
        {
          return enableSharedCalendarsControl;
        }
      }

      public string[] CalendarEntryTypes
      {
        get
        {
          return calendarEntryTypes;
        }
      }
    }

    /// <summary>
    /// Mutable holder of the dialog's values, shared by the bindings and the button handlers.
    /// Strings stay null and flags stay false until a stored preference is loaded or the user edits
    /// them.
    /// </summary>
    public class SettingsFormData
    {
      private string password;
      private bool savePassword;
      private string iniFilePath;
      private bool syncSharedCalendars;
      private bool decryptEmail;
      private uint calendarEntrySelection;

      public SettingsFormData()
      {

      }

      public string Password {
        get {
          return password;
        }
        set {
          password = value;
        }
      }

      public bool SavePassword {
        get {
          return savePassword;
        }
        set {
          savePassword = value;
        }
      }

      public string IniFilePath {
        get {
          return iniFilePath;
        }
        set {
          iniFilePath = value;
        }
      }

      public bool SyncSharedCalendars {
        get {
          return syncSharedCalendars;
        }
        set {
          syncSharedCalendars = value;
        }
      }

      public bool DecryptEmail {
        get {
          return decryptEmail;
        }
        set {
          decryptEmail = value;
        }
      }

      public uint CalendarEntrySelection {
        get {
          return calendarEntrySelection;
        }
        set {
          calendarEntrySelection = value;
        }
      }
   }
}
