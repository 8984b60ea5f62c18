/*
 * Models one backup category and its subcategories as a three-state checkbox tree for the backup
 * and restore dialog. A BackupCategoryInfo wraps an IDatabaseInformation and creates one
 * BackupSubCategoryInfo for each subcategory whose Type is "data" or "system", optionally limited
 * to a filter list. Selection moves both ways. Setting the category's Selected pushes the value
 * down to its subitems. Each subitem change calls back SubCategorySelectChanged, which recomputes
 * the category as true, false or null. Both paths end by calling
 * Parent.NotifyCategorySelectionChanged, so Parent must be set before any selection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalneVio.BackupRestore.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Common.ViewModel.Helpers;
using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// This is the view model class that tracks the state of the application category shown in the backup restore dialog.
    /// </summary>
    public class BackupCategoryInfo : ViewModelBase
    {
        #region Constant Defaults

        /// <summary>
        /// These are public static fields rather than constants, so any code can reassign them.
        /// </summary>
        public static string Settings = "settings";
        public static string Media = "media";
        public static string AppData = "app";

        public static string ESettings = "esettings";
        public static string EMedia = "emedia";
        public static string EAppData = "eapp";

        #endregion

        #region Fields

        private bool? _selected;
        private string _errorMessage;
        private bool _isEnabled;
        private bool _isCustom;

        #endregion

        #region Public Properties
        /// <summary>
        /// Chooses the Caption format: a record count when true, a byte size otherwise.
        /// </summary>
        public bool LegacyBackupFile { get; set; }
        
        /// <summary>
        /// Gets or sets the category view model.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        public IDatabaseInformation Category { get; set; }

        /// <summary>
        /// The category (the name BackupRestoreUtility.GetSelectedCategories uses).
        /// </summary>
        public IDatabaseInformation CategoryInfo
        {
            // Returns the same object as Category.
            get { return Category; }
        }

        /// <summary>
        /// Gets or sets the sub item list.
        /// </summary>
        /// <value>
        /// The sub item list.
        /// </value>
        public List<BackupSubCategoryInfo> SubItems { get; set; }
        
        /// <summary>
        /// Gets the field caption.
        /// </summary>
        /// <value>
        /// The caption.
        /// </value>
        public string Caption
        {
            get
            {
                // Legacy files show a record count, with the resource picked by the count:
                // NumRecords 1 uses DatabaseInfo, while 0 or 5 use DatabaseInfoMore.
                if (LegacyBackupFile && Category != null)
                {
                    uint count = Category.NumRecords;
                    if (count == 1)
                    {
                        return string.Format(Language.DatabaseInfo, Category.DisplayName, count);
                    }
                    else
                    {
                        return string.Format(Language.DatabaseInfoMore, Category.DisplayName, count);
                    }
                }
                else
                {
                    // A legacy file with a null Category also reaches this branch, so a null
                    // Category always gives a null caption.
                    if (Category == null)
                    {
                        return null;
                    }
                    else
                    {
                        // Sums only "data" and "system" subcategories of Category, whatever filter
                        // the constructor used. For example, data 2 MB, system 1 MB and another
                        // type at 5 MB give 3 MB.
                        if (Category.SubCategoryList != null && Category.SubCategoryList.Count > 0)
                        {
                            ulong size = 0;
                            foreach (var subcategory in Category.SubCategoryList)
                            {
                                if ((subcategory.Type == "data") || (subcategory.Type == "system"))
                                {
                                    size += subcategory.Size;
                                }
                            }

                            return string.Format(Language.CategoryInfo, Category.DisplayName, SizeConverter.ToFileSizeEx(size));
                        }
                        else
                        {
                            // With no subcategories, the category's own Size is shown.
                            return string.Format(Language.CategoryInfo, Category.DisplayName, SizeConverter.ToFileSizeEx(Category.Size));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Three-state value: true means all subitems are selected, false means none are, and null
        /// means some are. Null is reached only through SubCategorySelectChanged.
        /// </summary>
        public bool? Selected
        {
            get
            {
                return _selected;
            }

            set
            {
                // Assigning null is ignored, so the partial state cannot be set from outside.
                if (!value.HasValue) return;
                if (_selected == value) return;

                _selected = value;

                // Each subitem whose value actually changes calls back SubCategorySelectChanged,
                // which rewrites _selected. Because every subitem ends equal to value, the final
                // state is value.
                if (SubItems != null && SubItems.Count > 0)
                {
                    var selected = value.Value;
                    foreach (var subitem in SubItems)
                    {
                        subitem.Selected = selected;
                    }
                }

                // Parent is dereferenced without a check, so a category built with a null parent
                // throws here.
                this.Parent.NotifyCategorySelectionChanged();

                OnPropertyChanged("Selected");
            }
        }

        /// <summary>
        /// Gets the error message for the category info.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            private set
            {
                if (_errorMessage == value) return;

                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Reads true only when both the stored flag and IsCustom are true.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled && _isCustom;
            }

            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public bool IsCustom
        {
            get
            {
                return _isCustom;
            }

            set
            {
                if (_isCustom == value) return;
                _isCustom = value;
                OnPropertyChanged("IsCustom");
                // Raised as well because the IsEnabled getter reads _isCustom.
                OnPropertyChanged("IsEnabled");
            }
        }

        public BackupCategoryListViewModel Parent { get; private set; }
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BackupCategoryInfo"/> class.
        /// </summary>
        /// <param name="parent">The parent</param>
        /// <param name="categoryInfo">The category info.</param>
        public BackupCategoryInfo(BackupCategoryListViewModel parent, IDatabaseInformation categoryInfo, bool legacyBackupFile, List<ISubCategory> filteredSubCategories = null)
        {
            // Category must be non-null in this constructor because its SubCategoryList is read
            // unguarded. SubItems stays null when there are no subcategories.
            Parent = parent;
            LegacyBackupFile = legacyBackupFile;
            Category = categoryInfo;
            // Both flags start true, so IsEnabled initially reads true.
            IsEnabled = true;
            IsCustom = true;
            if (Category.SubCategoryList != null && Category.SubCategoryList.Count > 0)
            {
                SubItems = new List<BackupSubCategoryInfo>();
                foreach (var subCategory in Category.SubCategoryList)
                {
                    // A null filter keeps every subcategory, and an empty filter keeps none.
                    // Contains uses the subcategory's Equals.
                    if ((filteredSubCategories == null) || filteredSubCategories.Contains(subCategory))
                    {
                        if ((subCategory.Type == "data") || (subCategory.Type == "system"))
                        {
                            SubItems.Add(new BackupSubCategoryInfo(this, subCategory));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a category with no database: Caption is null, SubItems stays null, and Sort does
        /// nothing.
        /// </summary>
        public BackupCategoryInfo(BackupCategoryListViewModel parent)
        {
            Parent = parent;
            LegacyBackupFile = false;
            Category = null;
            IsEnabled = true;
            IsCustom = true;
        }

        /// <summary>
        /// Called by each subitem after its value changes, and it needs SubItems to be non-null. It
        /// writes _selected directly instead of using the Selected setter, so the value is not
        /// pushed back down to the subitems. For example, with 2 of 3 subitems selected the state
        /// becomes null. With an empty SubItems list no branch matches and _selected keeps its
        /// value.
        /// </summary>
        public void SubCategorySelectChanged(BackupSubCategoryInfo subCategory)
        {
            bool anySelected = SubItems.Any(x => x.Selected);
            bool anyNotSelected = SubItems.Any(x => !x.Selected);

            if (anySelected && !anyNotSelected)
            {
                // All selected
                _selected = true;
            }
            else if (!anySelected && anyNotSelected)
            {
                // None selected
                _selected = false;
            }
            else if (anySelected && anyNotSelected)
            {
                // Some selected
                _selected = null;
            }

            // Raised even when the computed state did not change.
            OnPropertyChanged("Selected");
            this.Parent.NotifyCategorySelectionChanged();
        }

        /// <summary>
        /// Orders subitems by their formatted Caption, which begins with the name. string.CompareTo
        /// uses a culture-sensitive comparison.
        /// </summary>
        public void Sort()
        {
            if (SubItems != null && SubItems.Count() > 0)
            {
                SubItems.Sort((l, r) => l.Caption.CompareTo(r.Caption));
            }
        }

        #endregion
    }

    /// <summary>
    /// One selectable subcategory, which reports each selection change to its owning category.
    /// </summary>
    public class BackupSubCategoryInfo : ViewModelBase
    {
        #region Fields
        private BackupCategoryInfo _backupParentInfo;
        private bool _selected;
        private bool _isEnabled;
        #endregion

        #region Public Properties

        public ISubCategory SubCategory { get; set; }
        public string Caption
        {
            get
            {
                // Formats the subcategory's Name and Size with the same resource the category
                // caption uses.
                return string.Format(Language.CategoryInfo, SubCategory.Name, SizeConverter.ToFileSizeEx(SubCategory.Size));
            }
        }
        public bool Selected
        {
            get
            {
                return _selected;
            }

            set
            {
                // _selected starts false because the constructor leaves it unset.
                if (_selected == value) return;
                
                _selected = value;
                // The parent is told before this item raises its own notification. It reads the
                // new value because _selected is already updated.
                _backupParentInfo.SubCategorySelectChanged(this);
                OnPropertyChanged("Selected");
            }
        }
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
		
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BackupSubCategoryInfo"/> class.
        /// </summary>
        /// <param name="backupParentInfo">The parent category info.</param>
        /// <param name="subCategoryInfo">The sub category info.</param>
        public BackupSubCategoryInfo(BackupCategoryInfo backupParentInfo, ISubCategory subCategoryInfo)
        {
            // The parent must be non-null, because the Selected setter calls into it on every
            // change.
            _backupParentInfo = backupParentInfo;
            SubCategory = subCategoryInfo;            
            IsEnabled = true;
        }
        #endregion
    }
}
