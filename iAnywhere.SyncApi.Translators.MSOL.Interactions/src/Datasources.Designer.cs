namespace iAnywhere.SyncApi.Translators.MSOL.Interactions
{
    partial class DataSources
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.Label1 = new System.Windows.Forms.Label();
            this.labelDataStore = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.TreeViewFolders = new System.Windows.Forms.TreeView();
            this.chkShowSubFolders = new System.Windows.Forms.CheckBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonSetPrimary = new System.Windows.Forms.Button();
            this.labelOutlookProfileName = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelDefaultFolder = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.buttonChangeOutlookProfile = new System.Windows.Forms.Button();
            this.buttonUseDefault = new System.Windows.Forms.Button();
            this.listViewSelectedItems = new System.Windows.Forms.ListView();
            this.txtErrors = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.Location = new System.Drawing.Point(9, 46);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(93, 13);
            this.Label1.TabIndex = 0;
            this.Label1.Text = "Current Datastore:";
            // 
            // labelDataStore
            // 
            this.labelDataStore.Location = new System.Drawing.Point(108, 46);
            this.labelDataStore.Name = "labelDataStore";
            this.labelDataStore.Size = new System.Drawing.Size(337, 13);
            this.labelDataStore.TabIndex = 1;
            this.labelDataStore.Text = "Datastore";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(377, 431);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(458, 431);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // TreeViewFolders
            // 
            this.TreeViewFolders.Location = new System.Drawing.Point(12, 109);
            this.TreeViewFolders.Name = "TreeViewFolders";
            this.TreeViewFolders.Size = new System.Drawing.Size(225, 279);
            this.TreeViewFolders.TabIndex = 6;
            this.TreeViewFolders.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewFolders_AfterSelect);
            this.TreeViewFolders.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewFolders_AfterExpand);
            // 
            // chkShowSubFolders
            // 
            this.chkShowSubFolders.AutoSize = true;
            this.chkShowSubFolders.Location = new System.Drawing.Point(378, 398);
            this.chkShowSubFolders.Name = "chkShowSubFolders";
            this.chkShowSubFolders.Size = new System.Drawing.Size(114, 17);
            this.chkShowSubFolders.TabIndex = 7;
            this.chkShowSubFolders.Text = "Include Subfolders";
            this.chkShowSubFolders.UseVisualStyleBackColor = true;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Enabled = false;
            this.buttonAdd.Location = new System.Drawing.Point(243, 220);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 8;
            this.buttonAdd.Text = "Add >";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Enabled = false;
            this.buttonRemove.Location = new System.Drawing.Point(243, 249);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 9;
            this.buttonRemove.Text = "< Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonSetPrimary
            // 
            this.buttonSetPrimary.Enabled = false;
            this.buttonSetPrimary.Location = new System.Drawing.Point(378, 353);
            this.buttonSetPrimary.Name = "buttonSetPrimary";
            this.buttonSetPrimary.Size = new System.Drawing.Size(128, 23);
            this.buttonSetPrimary.TabIndex = 11;
            this.buttonSetPrimary.Text = "Set as Primary";
            this.buttonSetPrimary.UseVisualStyleBackColor = true;
            this.buttonSetPrimary.Click += new System.EventHandler(this.buttonSetPrimary_Click);
            // 
            // labelOutlookProfileName
            // 
            this.labelOutlookProfileName.Location = new System.Drawing.Point(108, 17);
            this.labelOutlookProfileName.Name = "labelOutlookProfileName";
            this.labelOutlookProfileName.Size = new System.Drawing.Size(337, 13);
            this.labelOutlookProfileName.TabIndex = 13;
            this.labelOutlookProfileName.Text = "Outlook Profile Name";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 17);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 13);
            this.label3.TabIndex = 12;
            this.label3.Text = "Outlook Profile:";
            // 
            // labelDefaultFolder
            // 
            this.labelDefaultFolder.Location = new System.Drawing.Point(108, 75);
            this.labelDefaultFolder.Name = "labelDefaultFolder";
            this.labelDefaultFolder.Size = new System.Drawing.Size(337, 13);
            this.labelDefaultFolder.TabIndex = 15;
            this.labelDefaultFolder.Text = "Default Folder";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 75);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(76, 13);
            this.label5.TabIndex = 14;
            this.label5.Text = "Default Folder:";
            // 
            // buttonChangeOutlookProfile
            // 
            this.buttonChangeOutlookProfile.Location = new System.Drawing.Point(470, 12);
            this.buttonChangeOutlookProfile.Name = "buttonChangeOutlookProfile";
            this.buttonChangeOutlookProfile.Size = new System.Drawing.Size(84, 23);
            this.buttonChangeOutlookProfile.TabIndex = 16;
            this.buttonChangeOutlookProfile.Text = "Change";
            this.buttonChangeOutlookProfile.UseVisualStyleBackColor = true;
            this.buttonChangeOutlookProfile.Click += new System.EventHandler(this.buttonChangeOutlookProfile_Click);
            // 
            // buttonUseDefault
            // 
            this.buttonUseDefault.Location = new System.Drawing.Point(470, 70);
            this.buttonUseDefault.Name = "buttonUseDefault";
            this.buttonUseDefault.Size = new System.Drawing.Size(84, 23);
            this.buttonUseDefault.TabIndex = 17;
            this.buttonUseDefault.Text = "Use Default";
            this.buttonUseDefault.UseVisualStyleBackColor = true;
            this.buttonUseDefault.Click += new System.EventHandler(this.buttonUseDefault_Click);
            // 
            // listViewSelectedItems
            // 
            this.listViewSelectedItems.Location = new System.Drawing.Point(329, 109);
            this.listViewSelectedItems.MultiSelect = false;
            this.listViewSelectedItems.Name = "listViewSelectedItems";
            this.listViewSelectedItems.ShowItemToolTips = true;
            this.listViewSelectedItems.Size = new System.Drawing.Size(225, 238);
            this.listViewSelectedItems.TabIndex = 19;
            this.listViewSelectedItems.UseCompatibleStateImageBehavior = false;
            this.listViewSelectedItems.View = System.Windows.Forms.View.List;
            this.listViewSelectedItems.SelectedIndexChanged += new System.EventHandler(this.listViewSelectedItems_SelectedIndexChanged);
            // 
            // txtErrors
            // 
            this.txtErrors.ForeColor = System.Drawing.Color.Red;
            this.txtErrors.Location = new System.Drawing.Point(12, 398);
            this.txtErrors.Multiline = true;
            this.txtErrors.Name = "txtErrors";
            this.txtErrors.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtErrors.Size = new System.Drawing.Size(342, 54);
            this.txtErrors.TabIndex = 20;
            this.txtErrors.Visible = false;
            // 
            // DataSources
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(566, 465);
            this.Controls.Add(this.txtErrors);
            this.Controls.Add(this.listViewSelectedItems);
            this.Controls.Add(this.buttonUseDefault);
            this.Controls.Add(this.buttonChangeOutlookProfile);
            this.Controls.Add(this.labelDefaultFolder);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.labelOutlookProfileName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonSetPrimary);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.chkShowSubFolders);
            this.Controls.Add(this.TreeViewFolders);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.labelDataStore);
            this.Controls.Add(this.Label1);
            this.Name = "DataSources";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Folders for Synchronization";
            this.Load += new System.EventHandler(this.DataSources_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


        private System.Windows.Forms.Label Label1;
        private System.Windows.Forms.Label labelDataStore;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.TreeView TreeViewFolders;
        private System.Windows.Forms.CheckBox chkShowSubFolders;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Button buttonSetPrimary;
        private System.Windows.Forms.Label labelOutlookProfileName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelDefaultFolder;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button buttonChangeOutlookProfile;
        private System.Windows.Forms.Button buttonUseDefault;
        private System.Windows.Forms.ListView listViewSelectedItems;
        private System.Windows.Forms.TextBox txtErrors;
    }
}
