/*
 * Holds the list of backup categories the user can pick from, and turns the picks into a list of
 * name strings and back. The database-list constructor adds one item for each non-Legacy category
 * whose state is Idle, then sorts each item's sub-items. SetSelectedStatus marks items and
 * sub-items from a set of names. GetSelectedStatus builds the same kind of names back: a
 * category's Name when it is fully selected, or Name joined directly to a sub-category PackageId
 * for each selected sub-item. HasSelected and HasNoItems are worked out from Items each time they
 * are read, and AddItem raises the HasNoItems change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Common.ViewModel;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupCategoryListViewModel : ViewModelBase
    {
        #region Properties
        /// <summary>
        /// The parameterless constructor sets this to an empty list. AddItem is the only path here
        /// that appends to it and raises the HasNoItems change notification.
        /// </summary>
        public List<BackupCategoryInfo> Items { get; set; }

        /// <summary>
        /// This is false for a null or empty list. Otherwise it is true as soon as one item is
        /// selected or partly selected, so it stops at the first such item.
        /// </summary>
        public bool HasSelected
        {
            get
            {
                bool hasSelected = false;
                if ((Items != null) && (Items.Count > 0))
                {
                    foreach (BackupCategoryInfo item in Items)
                    {
                        // A null Selected means the item is partly selected, and that counts as a
                        // selection. For example, items with Selected false and then null give
                        // true.
                        if (item.Selected == null || (bool) item.Selected)
                        {
                            hasSelected = true;
                            break;
                        }
                    }
                }
                return hasSelected;
            }
        }

        public bool HasNoItems
        {
            get
            {
                // This is true for a null list as well as for an empty one.
                return Items == null || !(Items.Count > 0);
            }
        }

        public bool ShowNoItemWarning
        {
            get
            {
                return _showNoItemWarning;
            }
            set
            {
                // Returning early when the value is unchanged avoids raising PropertyChanged for
                // no change.
                if (_showNoItemWarning == value)
                {
                    return;
                }

                _showNoItemWarning = value;
                OnPropertyChanged("ShowNoItemWarning");
            }
        }

        /// <summary>
        /// Only NotifyCategorySelectionChanged raises this, and it passes null event args.
        /// </summary>
        public event EventHandler SelectionChanged;
        private bool _showNoItemWarning = false;
        #endregion

        #region Constructors
        public BackupCategoryListViewModel() 
        {
            Items = new List<BackupCategoryInfo>();
        }

        /// <summary>
        /// Items whose category is Legacy or whose state is not Idle are skipped. Each kept item is
        /// added with legacyItem false, and sorting runs once after all of them are added.
        /// </summary>
        public BackupCategoryListViewModel(IDeviceDatabaseList databaseList)
            : this()
        {
            foreach (KeyValuePair<string, IDeviceDatabaseInformation> ddi in databaseList)
            {
                if ((ddi.Value.Type != CategoryType.Legacy) && (ddi.Value.State == CategoryState.Idle))
                {
                    AddItem(ddi.Value, false);
                }
            }
            Sort();
        }
        #endregion

        /// <summary>
        /// Each item orders its own contents. The order of Items itself is left as it is.
        /// </summary>
        public void Sort() 
        {
            foreach (BackupCategoryInfo item in Items)
            {
                item.Sort();
            }
        }

        /// <summary>
        /// The set must not be null, because Contains is called on it. Names use the same form
        /// GetSelectedStatus produces. For example, with category name "A" and package id "p1", the
        /// set {"Ap1"} selects only that sub-item, while {"A"} selects the whole item.
        /// </summary>
        public void SetSelectedStatus(HashSet<string> selectedCategoriesSet)
        {
            if ((Items != null) && (Items.Count > 0))
            {
                foreach (BackupCategoryInfo item in Items)
                {
                    // When an item has no Category, this key stays null. HashSet<string> accepts a
                    // null key, so the lookup still runs and matches only if null is in the set.
                    string category = null;
                    if (item.Category != null)
                    {
                        category = item.Category.Name;
                    }

                    if (selectedCategoriesSet.Contains(category))
                    {
                        item.Selected = true;
                    }
                    else
                    {
                        bool anySelected = false;
                        if (item.SubItems != null && item.SubItems.Count > 0)
                        {
                            foreach (BackupSubCategoryInfo subItem in item.SubItems)
                            {
                                // The sub-item key is the category name followed directly by the
                                // PackageId, with no separator. This must stay in step with
                                // GetSelectedStatus.
                                string subCategoryName = item.Category.Name + subItem.SubCategory.PackageId;
                                bool matched = selectedCategoriesSet.Contains(subCategoryName);
                                subItem.Selected = matched;
                                if (matched)
                                {
                                    anySelected = true;
                                }
                            }
                        }
                        // Item.Selected is cleared when no sub-item matched; a partial selection
                        // is left partly selected (null) by the sub-items' SubCategorySelectChanged.
                        if (!anySelected)
                        {
                            item.Selected = false;
                        }
                    }
                }
            }
        }

        #region Name functions
        /// <summary>
        /// This gives back names in the form SetSelectedStatus accepts. A fully selected item adds
        /// only its category name. Otherwise each selected sub-item adds category name plus
        /// PackageId, so a partly selected item with two selected sub-items adds two entries.
        /// </summary>
        public List<string> GetSelectedStatus()
        {
            List<string> categories = new List<string>();
            foreach (BackupCategoryInfo item in Items)
            {
                //selected completely
                if (item.Selected != null && (bool)item.Selected)
                {
                    if (item.Category != null)
                    {
                        // add category name
                        categories.Add(item.Category.Name);
                    }
                }
                else
                {
                    // check if any subitem selected
                    if ((item.SubItems != null) && (item.SubItems.Count > 0))
                    {
                        foreach (BackupSubCategoryInfo subItem in item.SubItems)
                        {
                            if (subItem.Selected)
                            {
                                categories.Add(item.Category.Name + subItem.SubCategory.PackageId);//add category name and sub package id                                
                            }
                        }
                    }
                }
            }
            return categories;
        }
        #endregion Name functions
        /// <summary>
        /// When no handler is attached, nothing is raised.
        /// </summary>
        public void NotifyCategorySelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, null);
            }
        }

        /// <summary>
        /// The new item gets this list as its owner. It is returned so the caller can go on to
        /// configure it.
        /// </summary>
        public BackupCategoryInfo AddItem(IDatabaseInformation ddi, bool legacyItem, List<ISubCategory> filteredSubCategories = null)
        {
            BackupCategoryInfo item = new BackupCategoryInfo(this, ddi, legacyItem, filteredSubCategories);
            Items.Add(item);
            OnPropertyChanged("HasNoItems");
            return item;
        }
    }
}
