/*
 * Represents backup files in the restore dialog, either singly or as a group. BackupFileInfoGroup
 * holds a fixed collection of BackupFileInfo items under a count caption. BackupFileInfo holds one
 * file's metadata and, once the content can be read, builds the restore category tree and error
 * list from it. Selecting a file calls RestoreViewModel.SwitchBackupFile with that file, while
 * setting a group's IsSelected calls it with null. SetCategories builds the content and is reached
 * through LoadLeagcyBackupFile, or through DecryptLeagcyBackupFile for encrypted files.
 * ContentLoaded becomes true at the end of SetCategories.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Common.ViewModel.Helpers;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// This is the view model class that tracks a group of backup files shown in the restore dialog.
    /// </summary>
    public sealed class BackupFileInfoGroup : ViewModelBase
    {
        #region Public Properties

        public string Name 
        { 
            get;
            private set;
         }        

        /// <summary>
        /// Holds the number of files, not a byte size.
        /// </summary>
        public ulong Size 
        { 
            get; 
            private set;
        }

        public RestoreOptionsViewModel RestoreViewModel
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Always reads false, so a group never shows as selected. Any assignment, true or false,
        /// clears the current file through SwitchBackupFile(null).
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return false;
            }

            set
            {
                this.RestoreViewModel.SwitchBackupFile(null);
            }
        }

        public ObservableCollection<BackupFileInfo> Files
        {
            get;
            private set;
        }

        public string Caption
        {
            get
            {
                // One file uses the singular resource, while 0 or 3 files use the plural.
                return string.Format(this.Files.Count == 1 ? Language.LegacyBackupFileCount : Language.LegacyBackupFileCounts, this.Files.Count);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BackupFileInfoGroup"/> class.
        /// </summary>
        /// <param name="restoreViewModel">The restore view mode.</param>
        /// <param name="name">The file name</param>
        /// <param name="files">The files in the group</param>
        public BackupFileInfoGroup(RestoreOptionsViewModel restoreViewModel, string name, IEnumerable<BackupFileInfo> files)
        {
            this.RestoreViewModel = restoreViewModel;
            this.Name = name;
            // files is enumerated twice, here and in the loop, so a lazily computed sequence runs
            // twice.
            this.Size = (ulong)files.Count();
            this.Files = new ObservableCollection<BackupFileInfo>();
            foreach (var file in files)
            {
                this.Files.Add(file);
            }

            OnPropertyChanged("Caption");
        }

        #endregion
    }

    /// <summary>
    /// This is the view model class that tracks the state of a backup file shown in the restore dialog.
    /// </summary>
    public class BackupFileInfo : ViewModelBase
    {
        #region Fields

        private bool _isSelected;
        private BackupCategoryListViewModel _categories;
        private string _includeAppBinaryText;
        /// <summary>
        /// Stays null until SetCategories builds it from the backup's databases.
        /// </summary>
        private Model.DeviceCategoryList _categoryList;

        #endregion

        #region Public Properties

        public bool LegacyBackupFile 
        { 
            get; 
            private set; 
        }

        public string FileName
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public IBackupFile BackupFile
        {
            get;
            private set;
        }

        public RestoreOptionsViewModel RestoreViewModel
        {
            get;
            private set;
        }

        public BackupCategoryErrorViewModel Errors
        {
            get;
            private set;
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                if (_isSelected == value) return;

                _isSelected = value;

                // Only selection calls SwitchBackupFile. Deselection just raises the change.
                if (_isSelected)
                {
                    this.RestoreViewModel.SwitchBackupFile(this);
                }

                OnPropertyChanged("IsSelected");
            }
        }
        
        public string UIName
        {
            get
            {
                // A null Name gives an empty string. A trailing ".bbb" is cut by 4 characters, so
                // "home.bbb" becomes "home".
                string name = this.Name ?? "";
                if (name.EndsWith(".bbb"))
                {
                    return name.Remove(name.Length - 4);
                }
                else
                {
                    return name;
                }
            }
        }

        public string Caption
        {
            get
            {
                // Shows the backup size given to the constructor, formatted as a file size.
                return SizeConverter.ToFileSizeEx(this.Size);
            }
        }
        
        public ulong Size 
        { 
            get; 
            private set;
        }

        public DateTime Date
        {
            get;
            private set;
        }

        public bool IsEncrypted 
        { 
            get;
            private set;
        }

        public bool HasEMMC
        {
            get;
            private set;
        }

        /// <summary>
        /// RestoreContentConverter keeps the content hidden while this is false.
        /// </summary>
        public bool ContentLoaded { get; private set; }

        public BackupCategoryListViewModel Categories
        {
            get
            {
                return _categories;
            }

            private set
            {
                _categories = value;
                OnPropertyChanged("Categories");
            }
        }

        public string IncludeAppBinaryText
        {
            get
            {
                return _includeAppBinaryText;
            }

            set
            {
                if (_includeAppBinaryText == value) return;

                _includeAppBinaryText = value;
                OnPropertyChanged("IncludeAppBinaryText");
            }
        }

        public Model.DeviceCategoryList CategoryList
        {
            get
            {
                return _categoryList;
            }
        }

        #endregion

        public void SetCategories(string deviceVersion = null)
        {
            // Returns without changes, leaving ContentLoaded false, when the file is encrypted or
            // has no databases. BackupFile must be non-null here.
            if (this.IsEncrypted || this.BackupFile.Databases == null)
            {
                return;
            }

            _categoryList = new DeviceCategoryList(this.BackupFile.Databases);
            // Passes the legacy flag, the backup's categories, the device's category list and both
            // version values. It gets back the category tree and its errors.
            var restoreOptions = RestoreOperation.BuildRestoreList(LegacyBackupFile, _categoryList, this.RestoreViewModel.DeviceCategoryList, deviceVersion, this.BackupFile.DeviceVersion);

            this.Categories = restoreOptions.CategoryList;
            // Each assignment goes through the Selected setter, which pushes the value to
            // subitems. This runs before the SelectionChanged handler is attached, so these
            // initial selections do not trigger UpdateRestoreSpaceInformation.
            foreach (var category in this.Categories.Items)
            {
                category.Selected = true;
            }

            // Attached to the newly built list, so later selection changes refresh the space
            // information.
            this.Categories.SelectionChanged +=
                (s, e) =>
                {
                    this.RestoreViewModel.UpdateRestoreSpaceInformation();
                };

            // Errors has a plain private setter, so the explicit notification below is what tells
            // bindings it was replaced.
            this.Errors = new BackupCategoryErrorViewModel();

            this.Errors.UseRestoreTerminology = true;
            this.Errors.Errors = restoreOptions.Errors;
            // Formats the errors with restore wording, whereas the backup dialog uses
            // ErrorFormatContext.Backup.
            this.Errors.Errors.FormatErrors(ErrorFormatContext.Restore);
            this.Errors.HasAnyTransferrableItems = !this.Categories.HasNoItems;
            OnPropertyChanged("Errors");

            {
                ulong cacheSize = 0;

                // Sums the cached binary sizes. For example, apps of 10 MB and 5 MB give a 15 MB
                // text, while a total of 0 sets the text to null.
                foreach (var app in this.CategoryList.ApplicationBinaryCache)
                {
                    cacheSize += app.Value.Size;
                }

                if (cacheSize > 0)
                {
                    this.IncludeAppBinaryText = string.Format(Language.IncludeAppBinary, SizeConverter.ToFileSizeEx(cacheSize));
                }
                else
                {
                    this.IncludeAppBinaryText = null;
                }

                this.ContentLoaded = true;
            }
        }

        /// <summary>
        /// Loads the file from FileName and records its encryption and media card flags. Categories
        /// are built only when the file is not encrypted. A null load leaves all state unchanged,
        /// and any exception is logged and swallowed.
        /// </summary>
        public void LoadLeagcyBackupFile()
        {
            try
            {
                this.BackupFile = BackupFileLoader.Load(this.FileName, true);

                if (this.BackupFile != null)
                {
                    this.IsEncrypted = this.BackupFile.Encrypted;
                    this.HasEMMC = this.BackupFile.HasMediaCardBackup;
                    if (!this.IsEncrypted)
                    {
                        this.SetCategories();
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Failed to decrypt the backup file.", ex);
            }
        }
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BackupFileInfo"/> class.
        /// </summary>
        /// <param name="restoreViewModel">The restore view mode.</param>
        /// <param name="fileName">The file name</param>
        /// <param name="name">The name</param>
        /// <param name="date">The date</param>
        /// <param name="backupFile">The backup file</param>
        public BackupFileInfo(RestoreOptionsViewModel restoreViewModel, string fileName, string name, DateTime date, IBackupFile backupFile, ulong backupSize, bool legacyBackupFile)
        {
            // backupFile must be non-null because its flags are read here.
            this.RestoreViewModel = restoreViewModel;
            this.BackupFile = backupFile;
            this.LegacyBackupFile = legacyBackupFile;
            this.FileName = fileName;
            this.Name = name;
            this.Date = date;
            this.Size = backupSize;
            this.IsEncrypted = backupFile.Encrypted;
            this.HasEMMC = backupFile.HasMediaCardBackup;
            this.ContentLoaded = false;
        }

        #endregion
        /// <summary>
        /// Reloads the file from FileName and applies the password. Only after Load succeeds are
        /// IsEncrypted cleared and BackupFile replaced. Any exception returns false. If
        /// SetCategories is the step that throws, IsEncrypted and BackupFile have already changed.
        /// </summary>
        public bool DecryptLeagcyBackupFile(System.Security.SecureString password)
        {
            try
            {
                var backupFile = BackupFileLoader.Load(this.FileName, true);

                backupFile.Load(password);
                this.IsEncrypted = false;
                this.BackupFile = backupFile;
                this.SetCategories();
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Failed to decrypt the backup file.", ex);
                return false;
            }

            return true;
        }
    }
}
