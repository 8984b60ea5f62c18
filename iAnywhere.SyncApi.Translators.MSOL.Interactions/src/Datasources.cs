using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using static iAnywhere.SyncApi.SyncAPI;

namespace iAnywhere.SyncApi.Translators.MSOL.Interactions
{
    /// <summary>
    /// Sample UI for integrating and selecting DataSourecs for OUtlook email syncing
    /// </summary>
    public partial class DataSources : System.Windows.Forms.Form
    {

        /// <summary>
        /// CONSTANT for Treeview native actions
        /// </summary>
        public const int TVIF_STATE = 0x8;

        /// <summary>
        /// CONSTANT for Treeview native actions
        /// </summary>
        public const int TVIF_STATEIMAGEMASK = 0xF000;

        /// <summary>
        /// CONSTANT for Treeview native actions
        /// </summary>
        public const int TV_FIRST = 0x1100;

        /// <summary>
        /// CONSTANT for Treeview native actions
        /// </summary>
        public const int TVM_SETITEM = TV_FIRST + 63;

        /// <summary>
        /// Sends or posts the specified message to the window identified by a handle.
        /// </summary>
        /// <param name="hWnd">The handle of the window to receive the message</param>
        /// <param name="Msg">Message to be sent</param>
        /// <param name="wParam">Additional, message-specific information</param>
        /// <param name="lParam">Additional, message-specific information</param>
        /// <returns>Result of the message processing</returns>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// TVITEM structure
        /// </summary>
        public struct TVITEM
        {
            public Int32 mask;
            public IntPtr hItem;
            public Int32 state;
            public Int32 stateMask;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpszText;

            public Int32 cchTextMax;
            public Int32 iImage;
            public Int32 iSelectedImage;
            public Int32 cChildren;
            public IntPtr lParam;
        }
        
        /// <summary>
        /// Color to be used for read only folder text
        /// </summary>
        public Color FLD_COLOR_READ_ONLY = Color.Red;

        /// <summary>
        /// Color for write only folders text
        /// </summary>
        public Color FLD_COLOR_WRITE_ONLY = Color.Blue;

        /// <summary>
        /// Color for read/write folders text
        /// </summary>
        public Color FLD_COLOR_READ_WRITE = Color.Green;

        /// <summary>
        /// Color for no read or write for the specified users
        /// </summary>
        public Color FLD_COLOR_NO_PERMS = Color.Brown;

        /// <summary>
        /// Instance of the MSOL functioanlity for listing folders and setting mappings
        /// </summary>
        MSOLDatasourceProvider _msolDatasource;

        /// <summary>
        /// Selected folder as a OLFolder class
        /// </summary>
        OLFolder  _SelectedFolder;

        /// <summary>
        /// ContainerClass of the SelectedFolder. This is used to ensure user is selecting
        /// a similar type of folder
        /// </summary>
        string _SelectedFolderType;

        /// <summary>
        /// Represents the users default folder as an OLFolder class
        /// </summary>
        OLFolder _DefaultFolder;

        /// <summary>
        /// Boolean if we are currently loading the tree dialog. This is to 
        /// prevent the constant expand / contract that is needed to find the users
        /// selected folder. Try it above can take several minutes. This is to keep
        /// track and allow immediate expansion
        /// </summary>
        bool _IsLoading = false;

        /// <summary>
        /// A normal bold font
        /// </summary>
        Font fBold;

        /// <summary>
        /// List of any additional folders to be synced.
        /// </summary>
        List<OLFolder> _additionalFolders = new List<OLFolder>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="profileId">ProfileId associated with the device</param>
        /// <param name="contractId">Contract Id associated with the app</param>
        /// <param name="appId">AppID associated with the Device</param>
        public DataSources(int profileId, int contractId, int appId)
        {
            InitializeComponent();
            _msolDatasource = new MSOLDatasourceProvider(profileId, contractId, appId);
        }

        /// <summary>
        /// Invokes the interaction window.
        /// </summary>
        /// <returns>Dialog result, that process if the user received any errors</returns>
        public DialogResult InvokeInteraction(Form parentForm)
        {
            return this.ShowDialog(parentForm);
        }

        #region Form events

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            // Assumes a tree node is selected; the Add button is only enabled from AfterSelect
            // once FolderCanBeAdded passes.
            OLFolder folder = (OLFolder)TreeViewFolders.SelectedNode.Tag;
                ClearError();
                ListViewItem folderItem = new ListViewItem(folder.DisplayName);

                folderItem.ToolTipText = folder.FullFolderPath;
                folderItem.Tag = folder;

                OLFolder.AccessPerms folderAccess = folder.GetAccessPermissions();
                folderItem.ForeColor = FLD_COLOR_READ_WRITE;
                if (folderAccess == OLFolder.AccessPerms.Read)
                {
                    folderItem.ForeColor = FLD_COLOR_READ_ONLY;
                }
                if (folderAccess == OLFolder.AccessPerms.Write)
                {
                    folderItem.ForeColor = FLD_COLOR_WRITE_ONLY;
                }
                if (folderAccess == OLFolder.AccessPerms.NoPerms)
                {
                    folderItem.ForeColor = FLD_COLOR_NO_PERMS;
                }

                // The first item in an empty list becomes the primary and is drawn bold; later
                // additions go to _additionalFolders, which keeps the list order as primary first,
                // then extras.
                if (listViewSelectedItems.Items.Count < 1)
                {
                    _SelectedFolder = folder;
                    folderItem.Font = new Font(listViewSelectedItems.Font, FontStyle.Bold);
                }
                else
                {
                    _additionalFolders.Add(folder);
                }

                listViewSelectedItems.Items.Add(folderItem);
                this.buttonAdd.Enabled = false;
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            ClearError();
            OLFolder folder = (OLFolder)listViewSelectedItems.SelectedItems[0].Tag;
                // Folders are matched by Compare rather than by reference, so the item removed
                // from the backing field is the one that describes the same folder.
                if (folder.Compare(_SelectedFolder))
                {
                    _SelectedFolder = null;
                }
                else
                {
                    _additionalFolders.Remove(folder);
                }
                    // Removing the primary leaves no bold item and a null _SelectedFolder; OK then
                    // refuses until a new primary is set.
                    listViewSelectedItems.Items.Remove(listViewSelectedItems.SelectedItems[0]);
                    this.buttonAdd.Enabled = TreeViewFolders.SelectedNode != null && FolderCanBeAdded((OLFolder)TreeViewFolders.SelectedNode.Tag);
        }

        private void buttonSetPrimary_Click(object sender, EventArgs e)
        {
            ClearError();
            if (_SelectedFolder != null)
            {
                // The old primary is demoted to an extra before the new one is taken out of the
                // extras, so a swap never drops a folder. Example: primary A, extras [B]; setting
                // B gives primary B, extras [A].
                _additionalFolders.Add(_SelectedFolder);
            }
            _SelectedFolder = (OLFolder)listViewSelectedItems.SelectedItems[0].Tag;
            _additionalFolders.Remove(_SelectedFolder);
            // The list is rebuilt so the bold primary is shown first, followed by the extras.
            LoadSelectedFolders();
        }

        private void buttonUseDefault_Click(object sender, EventArgs e)
        {
            // Every extra folder is discarded, leaving the default folder as the only selection.
            _SelectedFolder = _DefaultFolder;
            _additionalFolders.Clear();
            LoadSelectedFolders();
        }

        private void buttonChangeOutlookProfile_Click(object sender, EventArgs e)
        {
            SelectOutlookProfile so = new SelectOutlookProfile();
                if (so.ShowDialog(this) == DialogResult.OK)
                {
                    // Retry tells the caller that the profile changed and the dialog must be
                    // reopened to reload its folders; nothing is saved.
                    this.DialogResult = DialogResult.Retry;
                }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            this.ClearError();

            // -- First Lets make sure a primary folder is selected
            if (_SelectedFolder == null)
            {
                ShowError("You must select a primary folder");
                return;
            }

            // The subfolder checkbox's state is sent only when the selected tree node is the
            // primary folder; otherwise the primary folder's own setting is kept.
            bool includeSubFolders = _SelectedFolder.IncludeSubFolders;
            if (TreeViewFolders.SelectedNode != null &&
                _SelectedFolder.Compare((OLFolder)TreeViewFolders.SelectedNode.Tag))
            {
                includeSubFolders = this.chkShowSubFolders.Checked;
            }
            int iRet = _msolDatasource.ValidateSelectedFolders(_SelectedFolder, 
                                            includeSubFolders,
                                            _additionalFolders.ToArray());
            if (iRet != 0)
            {
                ShowError(SyncAPI.Error.Description);
                return;
            }
            
            // Saving runs only after validation returns 0; any nonzero result shows
            // SyncAPI.Error.Description and keeps the dialog open.
            iRet = _msolDatasource.SaveSelectedFolders();
            if (iRet != 0)
            {
                ShowError(SyncAPI.Error.Description);
                return;
            }
            // Setting DialogResult closes the modal dialog and returns OK from InvokeInteraction.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void DataSources_Load(object sender, EventArgs e)
        {
            // Keeps the highlighted primary folder visible while focus is on other controls.
            this.TreeViewFolders.HideSelection = false;
            fBold = new Font(TreeViewFolders.Font, FontStyle.Bold);
            this.LoadFolderInfo();
        }

        private void TreeViewFolders_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // During the initial load, AddSubFolders expands nodes that contain the primary
            // folder; without this guard each of those expansions would clear and refetch the
            // children that were just built.
            if (_IsLoading)
                return;
            // Expanding replaces whatever children the node had, including the placeholder, with a
            // fresh folder listing, so collapsing and reopening a node reloads its subfolders each
            // time.
            OLFolder folder = (OLFolder)e.Node.Tag;
            e.Node.Nodes.Clear();
            if (folder.HasChildFolders)
            {
                this.AddSubFolders(e.Node, folder.ToString());
            }
        }

        private void TreeViewFolders_AfterSelect(object sender, TreeViewEventArgs e)
        {
            OLFolder folder = null;
            folder = (OLFolder)TreeViewFolders.SelectedNode.Tag;
            // The checkbox can only be used when the folder has children, and it shows the
            // folder's current IncludeSubFolders value.
            this.chkShowSubFolders.Enabled = folder.HasChildFolders;
            this.chkShowSubFolders.Checked = folder.IncludeSubFolders;

            this.buttonAdd.Enabled = FolderCanBeAdded(folder);
        }

        private void listViewSelectedItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MultiSelect is off, so SelectedItems[0] in Remove and Set as Primary is the only
            // selected item.
            buttonRemove.Enabled = listViewSelectedItems.SelectedItems.Count > 0;
            buttonSetPrimary.Enabled = listViewSelectedItems.SelectedItems.Count > 0;
            
        }
        #endregion


        /// <summary>
        ///  Loads the Data to be displayed in the form
        /// </summary>
        private void LoadFolderInfo()
        {
            // The flag must be cleared only after LoadTree; if RootFolders is null the method
            // returns early and the flag stays set, so later expansions never load children.
            this._IsLoading = true;
            this.labelDataStore.Text = _msolDatasource.DatastoreDisplayName;
            this.labelOutlookProfileName.Text = _msolDatasource.SelectedOutlookProfile;
            this.labelDefaultFolder.Text = _msolDatasource.DefaultFolder.DisplayName;
            _SelectedFolder = _msolDatasource.SelectedFolder;
            _DefaultFolder = _msolDatasource.DefaultFolder;
            // This keeps the provider's list instance, so Add and Remove in this form change that
            // same list object rather than a copy.
            _additionalFolders = _msolDatasource.AdditionalFolders;
            // _SelectedFolder is dereferenced here without a null check, so the provider must
            // supply a primary folder before the form loads. Its ContainerClass fixes which folder
            // type FolderIsValidSelection accepts for the rest of the dialog, even after the
            // primary is changed.
            _SelectedFolderType = _SelectedFolder.ContainerClass;
            LoadSelectedFolders();
            List<OLFolder> rootFolders  =_msolDatasource.RootFolders;
            if (rootFolders == null)
            {
                ShowError(SyncAPI.Error.Description);
                return;
            }
            this.LoadTree(rootFolders);      
            this._IsLoading = false;
        }
        
        /// <summary>
        /// Shows an error in the text box
        /// </summary>
        /// <param name="errorMessage">Error message that will be shown</param>
        private void ShowError(string errorMessage)
        {
            this.txtErrors.Visible = true;
            this.txtErrors.Text = errorMessage;
        }

        /// <summary>
        /// Clears any error that are currently being displayed
        /// </summary>
        private void ClearError()
        {
            this.txtErrors.Visible = false;
            this.txtErrors.Text = string.Empty;
        }

        /// <summary>
        /// Loads the selected folders currently selected by the user for syncing
        /// </summary>
        private void LoadSelectedFolders()
        {
            listViewSelectedItems.Items.Clear();
            // Assumes _SelectedFolder is not null; callers rebuild the list only after a primary
            // has been set.
            ListViewItem item = new ListViewItem(_SelectedFolder.DisplayName);
            item.Font = new Font(listViewSelectedItems.Font, FontStyle.Bold);
            item.ToolTipText = _SelectedFolder.FullFolderPath;
            item.Tag = _SelectedFolder;

            OLFolder.AccessPerms folderAccess = _SelectedFolder.GetAccessPermissions();
            item.ForeColor = FLD_COLOR_READ_WRITE;
            if (folderAccess == OLFolder.AccessPerms.Read)
            {
                item.ForeColor = FLD_COLOR_READ_ONLY;
            }
            if (folderAccess == OLFolder.AccessPerms.Write)
            {
                item.ForeColor = FLD_COLOR_WRITE_ONLY;
            }
            if (folderAccess == OLFolder.AccessPerms.NoPerms)
            {
                item.ForeColor = FLD_COLOR_NO_PERMS;
            }
            listViewSelectedItems.Items.Add(item);

            // The provider may return no list of extras, so a null list is shown as having none.
            if (_additionalFolders != null)
            {
                foreach (OLFolder folder in _additionalFolders)
                {
                    item = new ListViewItem(folder.DisplayName);
                    item.ToolTipText = folder.FullFolderPath;
                    item.Tag = folder;
                    folderAccess = folder.GetAccessPermissions();
                    item.ForeColor = FLD_COLOR_READ_WRITE;

                    if (folderAccess == OLFolder.AccessPerms.Read)
                    {
                        item.ForeColor = FLD_COLOR_READ_ONLY;
                    }
                    if (folderAccess == OLFolder.AccessPerms.Write)
                    {
                        item.ForeColor = FLD_COLOR_WRITE_ONLY;
                    }
                    if (folderAccess == OLFolder.AccessPerms.NoPerms)
                    {
                        item.ForeColor = FLD_COLOR_NO_PERMS;
                    }
                    listViewSelectedItems.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Creates the treeview of the current root folders from the device
        /// </summary>
        /// <param name="rootFolders"> List of the root folders for the device </param>
        private void LoadTree(List<OLFolder> rootFolders)
        {
            foreach (OLFolder folder in rootFolders)
            {
                TreeNode node = new TreeNode(folder.DisplayName);
                node.Tag = folder;
                node.ForeColor = FLD_COLOR_READ_WRITE;
                OLFolder.AccessPerms folderAccess = folder.GetAccessPermissions();
                if (folderAccess == OLFolder.AccessPerms.Read)
                {
                    // The colour checks are independent ifs, not else-ifs, so the last matching
                    // permission wins; any AccessPerms value not listed here keeps the read/write
                    // green.
                    node.ForeColor = FLD_COLOR_READ_ONLY;
                }
                if (folderAccess == OLFolder.AccessPerms.Write)
                {
                    node.ForeColor = FLD_COLOR_WRITE_ONLY;
                }
                if (folderAccess == OLFolder.AccessPerms.NoPerms)
                {
                    node.ForeColor = FLD_COLOR_NO_PERMS;
                }
                this.TreeViewFolders.Nodes.Add(node);
                // Only the branch leading to the stored primary folder is filled in eagerly, so
                // the tree opens already showing that folder; every other root gets a placeholder
                // child so it still shows an expand box.
                if (_SelectedFolder.IsAncestorOf(folder))
                {
                    this.AddSubFolders(node, folder.ToString());
                }
                else
                {
                    this.AddDummyItem(node);
                }
            }
        }

        /// <summary>
        /// Returns if a folder is a valid selection to be added
        /// </summary>
        /// <param name="Folder"> The OLFolder object to be verified </param>
        /// <returns> True if valid selection, false if not </returns>
        private bool FolderIsValidSelection(OLFolder Folder)
        {
            OLFolder.AccessPerms folderAccess = Folder.GetAccessPermissions();

            // A folder qualifies only if it is not a root, has the same ContainerClass as the
            // primary folder had at load, and has at least one of read or write access.
            if (!Folder.IsRootFolder &&  // cant select a root folder
                Folder.ContainerClass == _SelectedFolderType && // has the same container class
                folderAccess != OLFolder.AccessPerms.NoPerms) // has some access permissions
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Verified if the folder can be added to the sync folder list
        /// </summary>
        /// <param name="Folder">Folder to verify if it can be added</param>
        private bool FolderCanBeAdded(OLFolder Folder)
        {
            if (!FolderIsValidSelection(Folder))
            {
                return false;
            }
            if (IsAdditionalFolder(Folder))
            {
                return false;
            }
            // The current primary cannot be added again as an extra.
            if (Folder.Compare(_SelectedFolder))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if a folder is in the additional sync folders. This is used to determine is
        /// it shoud be added
        /// </summary>
        private bool IsAdditionalFolder(OLFolder folder)
        {
            // A null folder is never treated as already added.
            if (folder == null)
            {
                return false;
            }
            foreach(OLFolder af in _additionalFolders)
            {
                if (folder.Compare(af))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Add sub folders as specified by the user and the current directory
        /// </summary>
        /// <param name="Node">Main Node that is going to be added to it</param>
        /// <param name="sFolderId">The Folder ID of the OLFolder</param>
        private void AddSubFolders(TreeNode Node, string sFolderId)
        {
            // With no primary folder there is no path to follow, so no children are fetched;
            // AfterExpand then leaves the node with no children at all.
            if (_SelectedFolder == null)
            {
                return;
            }
            this.Cursor = Cursors.WaitCursor;
            List<OLFolder> folderList = _msolDatasource.GetAvailableDataSources(string.Empty, sFolderId);
            // On a failed listing the wait cursor is not restored, because the return skips the
            // reset at the end.
            if (folderList == null)
            {
                this.ShowError(SyncAPI.Error.Description);
                return;
            }

            TreeNode fldAdd;
            foreach (OLFolder folder in folderList)
            {
                // - start to build the nodes
                fldAdd = new TreeNode(folder.DisplayName);
                fldAdd.Tag = folder;
                if (FolderIsValidSelection(folder))
                {
                    fldAdd.NodeFont = fBold;
                    // Eligible folders are padded with spaces and drawn bold; the trailing spaces
                    // give the bold text room, since the node width is measured using the tree's
                    // normal font.
                    fldAdd.Text = " " + fldAdd.Text + "      ";
                }
                fldAdd.ForeColor = FLD_COLOR_READ_WRITE;
                OLFolder.AccessPerms folderAccess = folder.GetAccessPermissions();
                if (folderAccess == OLFolder.AccessPerms.Read)
                {
                    fldAdd.ForeColor = FLD_COLOR_READ_ONLY;
                }
                if (folderAccess == OLFolder.AccessPerms.Write)
                {
                    fldAdd.ForeColor = FLD_COLOR_WRITE_ONLY;
                }
                if (folderAccess == OLFolder.AccessPerms.NoPerms)
                {
                    fldAdd.ForeColor = FLD_COLOR_NO_PERMS;
                }
                Node.Nodes.Add(fldAdd);
                // Selecting the node here raises AfterSelect, which syncs the subfolder checkbox
                // and Add button to the primary folder while the tree is still being built.
                if (_SelectedFolder.Compare(folder))
                {
                    // -- if we found the currently selected folder lets select it for the user
                    TreeViewFolders.SelectedNode = fldAdd;
                }
                // Childless folders get no placeholder, so they show no expand box and AfterExpand
                // never fires for them.
                if (folder.HasChildFolders)
                {
                    if (_SelectedFolder.IsAncestorOf(folder))
                    {
                        this.AddSubFolders(fldAdd, folder.ToString());

                    }
                    else
                    {
                        this.AddDummyItem(fldAdd);
                    }
                }
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Add a dummy node. This is used for the magic that is used for expanding the
        /// tree and figuring if the node has any children
        /// </summary>
        /// <param name="Node"> Dummy Node is added to the other node. The is determine that
        /// the node has other subfolders that need to be explored </param>
        private void AddDummyItem(TreeNode Node)
        {
            // This placeholder only makes the node expandable; AfterExpand clears it before the
            // real children are loaded.
            Node.Nodes.Add("Dummy node this must be replaced");
        }
    }
}
