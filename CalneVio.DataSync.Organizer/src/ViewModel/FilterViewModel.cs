/*
 * Represents one row of the filter settings dialog: the chosen field, filtering method, operator
 * and operand values of a single filter. A row is new while it has no FilterInfo, and its
 * selections then live only in this object. AddOrRemoveFilter validates them, creates a FilterInfo
 * through the parent's filter manager and copies them over. Once a FilterInfo exists, each setter
 * also writes its value straight into it. Choosing a field sets the filtering method and loads the
 * operator list from the parent FilterSettingViewModel and the selectable values. The row adds
 * itself to or removes itself from the parent through its command.
 */
using System.Collections.Generic;
using System.Windows;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Logging;
using System;
using CalneVio.Common.View;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class FilterViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts as NONE, which Validate rejects, until a field selection supplies a method.
        /// </summary>
        FilterInfo.FilteringMethod _selectedFilteringMethod = (FilterInfo.FilteringMethod) PiFilteringMethod.NONE;
        /// <summary>
        /// Defaults to today at midnight; the constructor keeps this default when a loaded filter
        /// has no date.
        /// </summary>
        DateTime _dateTimeOperand = DateTime.Today;

        public List<FilterFieldInfo> FilterableFields
        {
            get 
            {
                // A row built without a parent cannot list fields and throws here.
                if (FilterSettingVM != null)
                {
                    return FilterSettingVM.FilterableFields;
                }
                else
                {
                    throw new InvalidOperationException("Invalid object");
                }
            }
        }

        string _defaultFieldOperatorText;
        public string DefaultFieldOperatorText
        {
            get
            {
                return _defaultFieldOperatorText;
            }
            set
            {
                _defaultFieldOperatorText = value;
                OnPropertyChanged("DefaultFieldOperatorText");
            }
        }

        List<FilterOperatorInfo> _fieldOperators;
        public List<FilterOperatorInfo> FieldOperators
        {
            get
            {
                return _fieldOperators;
            }
            private set
            {
                var oldValue = _fieldOperators;
                _fieldOperators = value;
                // Only a new list reference, or a null list, clears the chosen operator and resets
                // the prompt text. The parent hands out one cached list per data type, so
                // switching between two fields of the same type keeps the operator.
                if (!ReferenceEquals(_fieldOperators, oldValue)
                    || (_fieldOperators == null))
                {
                    SelectedFieldOperator = null;
                    DefaultFieldOperatorText = Language.FilterFieldOperator;
                    OnPropertyChanged("FieldOperators");
                }
            }
        }

        FilterFieldInfo _selectedFilterField;
        public FilterFieldInfo SelectedFilterField
        {
            get
            {
                return _selectedFilterField;
            }
            set
            {
                // The field's first filtering method is applied before the operators and values
                // are loaded. As a result, SelectedFieldValue, notified by the FieldValues setter,
                // is computed against the new method.
                _selectedFilterField = value;
                // Setting null keeps the previous method, operators and values and only marks the
                // field as required.
                if (_selectedFilterField != null)
                {
                    var filteringMethods = FilterInfo.GetFilteringMethods(_selectedFilterField.FieldType);
                    if ((filteringMethods != null) && (filteringMethods.Count > 0))
                    {
                        SelectedFilteringMethod = filteringMethods[0];
                    }

                    FieldOperators = FilterSettingVM
                        .GetFieldOperators(_selectedFilterField.FieldType);

                    FieldValues = _selectedFilterField.GetAvailableFieldValues();
                }
                OnPropertyChanged("SelectedFilterField");
                OnPropertyChanged("FieldSelectionRequired");
            }
        }
        public bool FieldSelectionRequired
        {
            get
            {
                return (SelectedFilterField == null);
            }
        }

        FilterOperatorInfo _selectedFieldOperator;
        public FilterOperatorInfo SelectedFieldOperator
        {
            get
            {
                return _selectedFieldOperator;
            }
            set
            {
                _selectedFieldOperator = value;
                // A null operator is stored here but not pushed into FilterData, which keeps its
                // previous operator.
                if ((FilterData != null) && (_selectedFieldOperator != null))
                {
                    FilterData.FieldOperator = _selectedFieldOperator;
                }
                OnPropertyChanged("SelectedFieldOperator");
                OnPropertyChanged("FieldOperatorSelectionRequired");
            }
        }
        public bool FieldOperatorSelectionRequired
        {
            get
            {
                return (SelectedFieldOperator == null);
            }
        }

        public FilterInfo.FilteringMethod SelectedFilteringMethod
        {
            get { return _selectedFilteringMethod; }
            set
            {
                _selectedFilteringMethod = value;
                // Only saved rows mirror the field and method into FilterData; new rows get them
                // in AddOrRemoveFilter.
                if (FilterData != null)
                {
                    FilterData.SetField(SelectedFilterField, _selectedFilteringMethod);
                }
                OnPropertyChanged("SelectedFilteringMethod");
            }
        }

        public bool Internal
        {
            get 
            { 
                // Only rows with a FilterInfo can be Internal; Visible is its inverse.
                return ((FilterData != null) && FilterData.Internal);
            }
        }

        public bool Visible
        {
            get
            {
                return !Internal;
            }
        }

        Dictionary<string, object> _fieldValues;
        public Dictionary<string, object> FieldValues 
        { 
            get 
            {
                return _fieldValues;
            }
            private set
            {
                _fieldValues = value;
                OnPropertyChanged("FieldValues");
                OnPropertyChanged("SelectedFieldValue");
            }
        }

        /// <summary>
        /// Maps NumericOperand to the matching entry of FieldValues, and only in NumericSelect
        /// mode.
        /// </summary>
        public KeyValuePair<string, object> SelectedFieldValue
        {
            get
            {
                if ((FieldValues != null) 
                    && (SelectedFilteringMethod == FilterInfo.FilteringMethod.NumericSelect))
                {
                    foreach (var fieldEntry in FieldValues)
                    {
                        // Int entries are compared with NumericOperand truncated to int, so an
                        // operand of 2.7 matches an entry holding 2; double entries must match
                        // exactly. With no match, the default pair, with a null key and value, is
                        // returned.
                        if (((fieldEntry.Value is int) && ((int) fieldEntry.Value == (int) NumericOperand))
                            || ((fieldEntry.Value is double) && ((double) fieldEntry.Value == NumericOperand)))
                        {
                            return fieldEntry;
                        }
                    }
                }
                return default(KeyValuePair<string, object>);
            }
            set
            {
                // Values that are neither int nor double are ignored, as is any value outside
                // NumericSelect mode or before FieldValues exist.
                if ((FieldValues != null)
                    && (SelectedFilteringMethod == FilterInfo.FilteringMethod.NumericSelect))
                {
                    if (value.Value is int)
                    {
                        NumericOperand = (int) value.Value;
                        return;
                    }
                    if (value.Value is double)
                    {
                        NumericOperand = (double) value.Value;
                        return;
                    }
                }        
            }
        }

        #region Value - Operand

        string _textOperand;
        public string TextOperand 
        {
            get { return _textOperand; }
            set
            {
                _textOperand = value;
                // Every operand below follows the same pattern: the value is always kept locally
                // and is written into FilterData only when the row is saved.
                if (FilterData != null)
                {
                    FilterData.TextOperand = _textOperand;
                }
            }
        }

        static List<bool> _boolValues;
        public static List<bool> BoolValues
        {
            get
            {
                // One static list, true then false, created on first use and shared by all rows.
                if (_boolValues == null)
                {
                    _boolValues = new List<bool>();
                    _boolValues.Add(true);
                    _boolValues.Add(false);
                }
                return _boolValues;
            }
        }
        bool _boolOperand;
        public bool BoolOperand
        {
            get { return _boolOperand; }
            set
            {
                _boolOperand = value;
                if (FilterData != null)
                {
                    FilterData.BoolOperand = _boolOperand;
                }
            }
        }

        double _numericOperand;
        /// <summary>
        /// Private; it changes only through the setter of SelectedFieldValue, and the constructor
        /// fills its backing field directly.
        /// </summary>
        double NumericOperand
        {
            get { return _numericOperand; }
            set
            {
                _numericOperand = value;
                if (FilterData != null)
                {
                    FilterData.NumericOperand = _numericOperand;
                }
            }
        }

        public DateTime DateTimeOperand
        {
            get 
            {
                // While FromCurrentOperand is true, each read overwrites the stored value with
                // today's date at midnight.
                if (FromCurrentOperand)
                {
                    // System date can change if application is running for longer time than one day
                    _dateTimeOperand = DateTime.Today;
                }
                return _dateTimeOperand;     
            }
            set
            {
                _dateTimeOperand = value;
                if (FilterData != null)
                {
                    FilterData.DateTimeFromOperand = _dateTimeOperand;
                }
            }
        }

        public TimeSpan TimeOperand
        {
            // Splits DateTimeOperand into date and time: writing 14:30 keeps the date part and
            // replaces the time. While FromCurrentOperand is true, the time reads as 00:00.
            get { return DateTimeOperand.TimeOfDay; }
            set { DateTimeOperand = DateTimeOperand.Date + value; }
        }

        bool _fromCurrentOperand;
        public bool FromCurrentOperand
        {
            get { return _fromCurrentOperand; }
            set
            {
                _fromCurrentOperand = value;
                if (FilterData != null)
                {
                    FilterData.FromCurrentOperand = _fromCurrentOperand;
                }
                OnPropertyChanged("FromCurrentOperand");
            }
        }

        #endregion

        protected FilterSettingViewModel FilterSettingVM
        {
            get;
            private set;
        }


        FilterInfo _filterData;
        public FilterInfo FilterData 
        {
            get { return _filterData; }
            // Assigning a FilterInfo is what turns a new row into a saved one, hence the IsNew
            // notification.
            internal set 
            { 
                _filterData = value;
                OnPropertyChanged("IsNew");
            }
        }

        public bool IsNew
        {
            get
            {
                return (FilterData == null);
            }
        }

        /// <summary>
        /// An operator is required first. After that, every listed method except NONE and
        /// NONE_OWNER passes, and any other method value fails.
        /// </summary>
        internal bool Validate()
        {
            bool ret = false;
            if (!FieldOperatorSelectionRequired)
            {
                switch ((int) SelectedFilteringMethod)
                {
                    case (int) PiFilteringMethod.NONE:
                    case (int) PiFilteringMethod.NONE_OWNER:
                        break;
                    case (int) PiFilteringMethod.BOOLEAN_EXACT:
                        ret = true;
                        break;
                    case (int) PiFilteringMethod.TEXT:
                        ret = true;
                        break;
                    case (int) PiFilteringMethod.DATE_EXACT: // 0x00010000
                    case (int) PiFilteringMethod.TIME_EXACT:
                    case (int) PiFilteringMethod.DATETIME_EXACT:
                        ret = true;
                        break;
                    case (int) PiFilteringMethod.BOOLEAN:
                        ret = true;
                        break;
                    case (int) PiFilteringMethod.NumericSelect:
                        ret = true;
                        break;
                }
            }
            return ret;
        }

        public CommandBase AddOrRemoveFilterCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// For a new row that passes validation, this creates the FilterInfo, copies all selections
        /// into it and appends the next blank row. For a saved row, the row removes itself from the
        /// parent.
        /// </summary>
        protected void AddOrRemoveFilter(object sender)
        {
            if (IsNew)
            {
                if (Validate())
                {
                    // Assigning FilterData first makes the row saved; the copies below write
                    // straight into the new FilterInfo.
                    FilterData = FilterSettingVM.FilterManager.CreateFilter();
                    FilterData.SetField(SelectedFilterField, SelectedFilteringMethod);
                    FilterData.FieldOperator = SelectedFieldOperator;
                    // Only the operand that belongs to the filtering method is copied. For
                    // example, TEXT copies TextOperand alone, while the date and time methods copy
                    // the date and the from-current flag.
                    switch ((int) SelectedFilteringMethod)
                    {
                        case (int)PiFilteringMethod.BOOLEAN_EXACT:
                            FilterData.BoolOperand = BoolOperand;
                            break;
                        case (int)PiFilteringMethod.TEXT:
                            FilterData.TextOperand = TextOperand;
                            break;
                        case (int) PiFilteringMethod.DATE_EXACT: // 0x00010000
                        case (int) PiFilteringMethod.TIME_EXACT:
                        case (int) PiFilteringMethod.DATETIME_EXACT:
                            FilterData.DateTimeFromOperand = DateTimeOperand;
                            FilterData.FromCurrentOperand = FromCurrentOperand;
                            break;
                        case (int) PiFilteringMethod.BOOLEAN:
                            FilterData.BoolOperand = BoolOperand;
                            break;
                        case (int)PiFilteringMethod.NumericSelect:
                            FilterData.NumericOperand = NumericOperand;
                            break;
                    }
                    // Appending leaves this row saved, above a fresh blank row.
                    FilterSettingVM.AddNewFilter();
                }
                else
                {
                    var viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                    var dialog = new DesktopDialogWindow(viewModel);
                    viewModel.MessageText = Language.FilterValidationErrorHeadline;
                    viewModel.ExplanationText = Language.FilterValidationErrorMessage;
                    viewModel.Image = @"/CalneVio.Common;component/Resources/error.png";
                    dialog.Owner = (sender != null && sender is Window) ? sender as Window : SyncWindowUtility.GetActiveWindow();
                    dialog.ShowDialog();
                    return;
                }
            }
            else
            {
                // RemoveFilter re-adds a blank row if this was the last row.
                FilterSettingVM.RemoveFilter(this);
            }
        }

        /// <summary>
        /// Set in the constructor from the parent's row count.
        /// </summary>
        public int Row
        {
            get;
            set;
        }

        public FilterViewModel(FilterSettingViewModel filterSettingVM, FilterInfo filterInfo)
        {
            FilterSettingVM = filterSettingVM;
            AddOrRemoveFilterCommand = new CommandBase(AddOrRemoveFilter);
            
            // For a loaded filter, FilterData is set first, so the setters called below also write
            // their selections back into it.
            if (filterInfo != null)
            {
                FilterData = filterInfo;
                if (FilterableFields != null)
                {
                    foreach (var filterField in FilterableFields)
                    {
                        // Fields are matched by FieldId. If none matches, no field is selected, no
                        // operators are loaded, and the operator loop below is skipped.
                        if (string.Compare(filterField.FieldId, filterInfo.FieldId) == 0)
                        {
                            SelectedFilterField = filterField;
                            break;
                        }
                    }
                    // Set after the field, replacing the first method the field setter picked with
                    // the filter's own method as read here.
                    SelectedFilteringMethod = filterInfo.FilterMethod;
                }
                if (FieldOperators != null)
                {
                    foreach (var fieldOperator in FieldOperators)
                    {
                        // Operators are matched by their DataOperator and DataContentOperator
                        // values rather than by reference.
                        if ((fieldOperator.DataOperator == filterInfo.FieldOperator.DataOperator) 
                            && (fieldOperator.DataContentOperator == filterInfo.FieldOperator.DataContentOperator))
                        {
                            SelectedFieldOperator = fieldOperator;
                            break;
                        }
                    }
                }

                // Operands go to the backing fields, which skips the setters' write-back into
                // FilterData.
                _boolOperand = filterInfo.BoolOperand;
                _numericOperand = filterInfo.NumericOperand;
                _textOperand = filterInfo.TextOperand;
                _fromCurrentOperand = filterInfo.FromCurrentOperand;
                // DateTime.MinValue marks an unset date, in which case the today default is kept.
                if (filterInfo.DateTimeFromOperand != DateTime.MinValue)
                {
                    _dateTimeOperand = filterInfo.DateTimeFromOperand;
                }
            }
            // One-based position: the parent's current row count plus one, so 3 when two rows
            // already exist.
            Row = filterSettingVM.Filters.Count + 1;
        }
    }
}
