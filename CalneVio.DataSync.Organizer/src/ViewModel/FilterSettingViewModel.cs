/*
 * Holds the state of the filter settings dialog: the filter rows, the fields that can be filtered
 * and the rule that combines filters, all read from and written back through a SyncFilterManager.
 * The constructor loads the stored filters into one FilterViewModel each and appends a blank row
 * for entering a new filter. Rows ask this class for the operators of their field's data type, and
 * they call AddNewFilter and RemoveFilter as they are added or removed. ApplyCommand pairs
 * ApplyFilters, which rewrites the stored filters in row order, with CanApplyFilters, which
 * validates saved rows and offers to add valid new ones.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Logging;
using System;
using System.Collections.Generic;
using CalneVio.Common.View;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class FilterSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// Cache of operator lists per data type; it stays null until OperatatorsByDataType first
        /// builds it.
        /// </summary>
        protected Dictionary<FilterFieldInfo.DataType, List<FilterOperatorInfo>> _operatorsByDataType;

        internal SyncFilterManager FilterManager
        {
            get; set; 
        }

        internal List<FilterInfo> OriginalFilterInfoList
        {
            get; set; 
        }

        /// <summary>
        /// Reads and writes the manager's combining rule directly, with no local copy and no change
        /// notification.
        /// </summary>
        public SyncFilterManager.FilterRule SelectedFilterRule
        {
            get
            {
                return FilterManager.FilterCombiningRule;
            }
            set
            {
                FilterManager.FilterCombiningRule = value;
            }
        }

        public List<FilterFieldInfo> FilterableFields
        {
            get;
            private set;
        }

        public ObservableCollection<FilterViewModel> Filters
        {
            get;
            private set;
        }

        public CommandBase ApplyCommand
        {
            get;
            private set;
        }

        public CommandBase CancelCommand
        {
            get;
            private set;
        }

        protected Dictionary<FilterFieldInfo.DataType, List<FilterOperatorInfo>> OperatatorsByDataType 
        {
            get 
            {
                // Built once from FilterableFields. When several fields share a data type, only
                // the first field's operator list is kept, and all rows share these same list
                // instances.
                if (_operatorsByDataType == null)
                {
                    _operatorsByDataType = new Dictionary<FilterFieldInfo.DataType, List<FilterOperatorInfo>>();
                    foreach (var fieldInfo in FilterableFields)
                    {
                        if (!_operatorsByDataType.ContainsKey(fieldInfo.FieldType))
                        {
                            _operatorsByDataType.Add(fieldInfo.FieldType, fieldInfo.GetAvailableFieldOperators());
                        }
                    }
                }
                return _operatorsByDataType;
            }
        }

        public List<FilterOperatorInfo> GetFieldOperators(FilterFieldInfo.DataType dataType)
        {
            List<FilterOperatorInfo> ret;
            // TryGetValue leaves ret null for a data type that no filterable field has, so callers
            // get null rather than an exception.
            OperatatorsByDataType.TryGetValue(dataType, out ret);
            return ret;
        }

        public void AddNewFilter()
        {
            // A row built with a null FilterInfo is new (IsNew is true) until its add command
            // creates a FilterInfo for it.
            Filters.Add(new FilterViewModel(this, null));
            OnPropertyChanged("Filters");
        }

        public void RemoveFilter(FilterViewModel filter)
        {
            // Rows not in the collection are ignored.
            if (Filters.Contains(filter))
            {
                Filters.Remove(filter);
                // Keeps at least one row, a blank one, so the dialog still has an entry line after
                // the last filter is removed.
                if (Filters.Count == 0)
                {
                    AddNewFilter();
                }
                OnPropertyChanged("Filters");
            }
        }

        /// <summary>
        /// Walks every row. A saved row that fails Validate stops the walk with an error dialog and
        /// returns false. New rows that pass Validate are collected, and new rows that fail, such
        /// as the untouched blank row, are skipped.
        /// </summary>
        public bool CanApplyFilters(object sender)
        {
            var unsavedFilters = new List<FilterViewModel>();
            foreach (FilterViewModel filterViewModel in Filters)
            {
                if (filterViewModel.IsNew)
                {
                    if (filterViewModel.Validate())
                    {
                        unsavedFilters.Add(filterViewModel);
                    }
                }
                else
                {
                    if (!filterViewModel.Validate())
                    {
                        var viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                        var dialog = new DesktopDialogWindow(viewModel);
                        viewModel.MessageText = Resources.Language.FilterValidationErrorHeadline;
                        viewModel.ExplanationText = Resources.Language.FilterValidationErrorMessage;
                        viewModel.Image = @"/CalneVio.Common;component/Resources/error.png";
                        // The dialog is owned by the sender when it is a Window, otherwise by the
                        // currently active window.
                        dialog.Owner = (sender != null && sender is Window) ? sender as Window : SyncWindowUtility.GetActiveWindow();
                        dialog.ShowDialog();
                        return false;
                    }
                }
            }

            // Yes adds each collected row before applying, Cancel returns false, and any other
            // result, such as No, applies without those rows.
            if (unsavedFilters.Count > 0)
            {
                var viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.YesNoCancel);
                var dialog = new DesktopDialogWindow(viewModel);
                viewModel.MessageText = Resources.Language.FilterSavingHeadline;
                viewModel.ExplanationText = Resources.Language.FilterSavingDescription;
                viewModel.Image = @"/CalneVio.Common;component/Resources/warning.png";
                dialog.Owner = (sender != null && sender is Window) ? sender as Window : SyncWindowUtility.GetActiveWindow();
                dialog.ShowDialog();
                if (viewModel.Result == MessageBoxResult.Yes)
                {
                    // The loop runs over the separate list because each add appends a fresh blank
                    // row to Filters, which would break an enumeration of Filters itself.
                    foreach (FilterViewModel newFilterViewModel in unsavedFilters)
                    {
                        if (newFilterViewModel.AddOrRemoveFilterCommand.CanExecute(sender))
                        {
                            newFilterViewModel.AddOrRemoveFilterCommand.Execute(sender);
                        }
                    }
                }
                else if (viewModel.Result == MessageBoxResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }

        internal void ApplyFilters_BetterWay()
        {
            // Remove filters from PI DB which were originally loaded from PI DB
            // but are no longer in the ViewModel
            var newFilters = new List<FilterInfo>();
            foreach (FilterViewModel filterViewModel in Filters)
            {
                if (!filterViewModel.IsNew)
                {
                    newFilters.Add(filterViewModel.FilterData);
                }
            }
            foreach (FilterInfo filterInfo in OriginalFilterInfoList)
            {
                if (!newFilters.Contains(filterInfo))
                { 
                    LogService.Logger.DebugFormat("Delete sync filter: {0}", filterInfo.Description);
                    if (!FilterManager.DeleteFilter(filterInfo))
                    {
                        throw new ApplicationException("Failed to delete filter");
                    }
                }
            }

            // Save remaining view model filters to PI DB
            foreach (FilterInfo filterInfo in newFilters)
            {
                if (OriginalFilterInfoList.Contains(filterInfo))
                {
                    LogService.Logger.DebugFormat("Update sync filter: {0}", filterInfo.Description);
                    if (!FilterManager.UpdateFilter(filterInfo, OriginalFilterInfoList.IndexOf(filterInfo)))
                    {
                        throw new ApplicationException("Failed to update filter");
                    }
                }
                else
                {
                    LogService.Logger.DebugFormat("Add sync filter: {0}", filterInfo.Description);
                    if (!FilterManager.AddFilter(filterInfo, newFilters.IndexOf(filterInfo)))
                    {
                        throw new ApplicationException("Failed to save filter");
                    }
                }
            }

            // Commit saved filters
            if (!FilterManager.SaveFilters())
            {
                throw new ApplicationException("Failed to save sync filters");
            }
        }

        /// <summary>
        /// Only saved rows are written; new rows, including the blank one, are skipped.
        /// </summary>
        internal void ApplyFilters(object sender)
        {
            var filters = new List<FilterInfo>();
            foreach (FilterViewModel filterViewModel in Filters)
            {
                if (!filterViewModel.IsNew)
                {
                    filters.Add(filterViewModel.FilterData);
                }
            }

            LogService.Logger.DebugFormat("Remove existing sync filters");
            // Everything stored is deleted first, and then each saved row is added again with its
            // position as the index. The stored order therefore follows the row order; for
            // example, the third saved row is added with index 2.
            if (!FilterManager.DeleteAllFilters())
            {
                // A false result from any manager call aborts with an ApplicationException, and
                // this method undoes none of the earlier calls.
                throw new ApplicationException("Failed to delete sync filters");
            }

            // Save remaining view model filters to PI DB
            foreach (FilterInfo filterInfo in filters)
            {
                LogService.Logger.DebugFormat("Add sync filter: {0}", filterInfo.Description);
                if (!FilterManager.AddFilter(filterInfo, filters.IndexOf(filterInfo)))
                {
                    throw new ApplicationException("Failed to save filter");
                }
            }

            // Commit saved filters
            if (!FilterManager.SaveFilters())
            {
                throw new ApplicationException("Failed to save sync filters");
            }
        }

        /// <summary>
        /// Order matters here: FilterManager, FilterableFields and an empty Filters must be set
        /// before rows are built. Each FilterViewModel reads the fields, asks for operators and
        /// takes its Row number from Filters.Count, so the first loaded filter gets Row 1.
        /// </summary>
        internal FilterSettingViewModel(SyncFilterManager filterManager)
        {
            FilterManager = filterManager;
            OriginalFilterInfoList = FilterManager.GetFilters(true);
            FilterableFields = FilterManager.FilterableFields;
            Filters = new ObservableCollection<FilterViewModel>();
            foreach (var filterInfo in OriginalFilterInfoList)
            {
                Filters.Add(new FilterViewModel(this, filterInfo));
            }
            // Trailing blank row for entering the next filter.
            Filters.Add(new FilterViewModel(this, null));
            // CanApplyFilters is the can-execute check paired with ApplyFilters; it may show
            // dialogs and add rows.
            ApplyCommand = new CommandBase(ApplyFilters, CanApplyFilters);
            CancelCommand = new CommandBase((arg) => { });
        }
    }
}
