using System;
using System.Collections.Generic;
using System.Globalization;

using CalneVio.Services.Logging;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// This wraps a single native sync filter. Values the native filter cannot hold are kept as
    /// string custom properties under the names below, and readers and writers must agree on those
    /// names and formats.
    /// </summary>
    public class FilterInfo
    {
        // Predefined filter objects can be identified by their unique CustomFilterName values.
        // But in the DSAPI's filter descriptor model, the CustomFilterName values are not
        // mutually exclusive; the CustomFilterName identifies the filter only within the
        // scope of the filter's associated FilterSource (which in some cases can be
        // CustomSync or ICSMultipleCalendar). So we prepend each unique identifier static
        // string value for predefined filters with a unique FilterSource-agnostic string
        // in order to avoid collisions with similar filters belonging to other FilterSources.
        private const string CustomDateFilter = "TORRORA Date Filter";
        /// <summary>
        /// These names are matched exactly in both mapping directions, so renaming one orphans
        /// filters that were already stored.
        /// </summary>
        private const string CustomTimeFilter = "TORRORA Time Filter";
        private const string CustomDateTimeFilter = "TORRORA Date Time Filter";
        private const string CustomBooleanFilter = "TORRORA Boolean Filter";

        // Custom properties for certain predefined filters
        private const string CustomPropertyInternal = "Internal";
        /// <summary>
        /// These keys are persisted with the filter. Changing a key loses the values stored under
        /// the old key.
        /// </summary>
        private const string CustomPropertyCreator = "Creator";
        private const string CustomPropertyOperator = "Operator";
        private const string CustomPropertyFromDateTime = "DateTimeFrom";
        private const string CustomPropertyToDateTime = "DateTimeTo";
        private const string CustomPropertyFromCurrent = "FromCurrent";
        private const string CustomPropertyBoolValue = "BoolValue";

        private iAnywhere.SyncApi.Contracts.Filter _syncSdkfilter;

        // Set to US English for consistency across all locales to optimize for
        // consistency (even though we have to avoid using the default
        // date/time formatting).
        private CultureInfo CustomFilterDateTimeFormatProvider = new CultureInfo("en-US", false);

        // Internal constructor
        internal FilterInfo(iAnywhere.SyncApi.Contracts.Filter syncSdkFilter)
        {
            // A null filter is accepted here and leaves the object invalid rather than throwing.
            SyncSdkFilter = syncSdkFilter;
        }

        // Properties
        internal iAnywhere.SyncApi.Contracts.Filter SyncSdkFilter
        {
            get
            {
                return _syncSdkfilter;
            }
            private set
            {
                _syncSdkfilter = value;
            }
        }

        /// <summary>
        /// A filter is valid exactly when a native filter is wrapped. Most members throw
        /// InvalidOperationException when it is absent.
        /// </summary>
        public bool Valid
        {
            get
            {
                return (SyncSdkFilter != null);
            }
        }

        // Helper method to ensure that this object is in a valid state.
        // Throws an InvalidOperationException exception if this
        // object is not in a valid state.
        private void ValidateState()
        {
            if (!Valid)
            {
                throw new InvalidOperationException("Invalid object");
            }
        }

        // Returns a description of this filter
        public string Description
        {
            get
            {
                ValidateState();
                return SyncSdkFilter.ToString();
            }
        }

        // Identifies the field of the data object (corresponding to
        // FilterFieldInfo.FieldId) that this filter will evaluate.
        public string FieldId
        {
            get
            {
                ValidateState();
                return SyncSdkFilter.FieldId;
            }
        }

        // Identifies the field of the data object (corresponding to
        // FilterFieldInfo.FieldName) that this filter will evaluate.
        public string FieldName
        {
            get
            {
                ValidateState();
                return SyncSdkFilter.FieldName;
            }
        }

        // Identifies the filtering method used by this filter.
        // Some of these methods (like ByInstanceCount, and
        // ByCustomValue) are mutually exclusive in that
        // the evaluation process uses evaluators with the
        // corresponding names.
        public FilteringMethod FilterMethod
        {
            get
            {
                ValidateState();
                // The method is recomputed on every read from Type and CustomFilterName, and an
                // unmapped pair also logs an error each time.
                return SyncSdkFilterTypeToFilteringMethod(SyncSdkFilter.Type,
                    SyncSdkFilter.CustomFilterName);
            }
        }

        // All predefined filters (TORRORA Date Filter, TORRORA Time Filter, TORRORA Date Time Filter and
        // TORRORA Boolean Filter) contain a string property named "Operand" that contains the date 
        // and/or time value constraint used for evaluating whether an item needs to be synchronized
        // to a device or desktop. Additionally, certain custom filters will contain other properties
        // in addition to the string "Operand" property. The GetOperands and SetOperands methods
        // encapsulate the manipulation of the different properties of predefined filters
        // such that all filters can be seen to contain a uniform set of list of properties.

        // Helper to map native filter type to our definition of a FilteringMethod type
        internal static FilteringMethod SyncSdkFilterTypeToFilteringMethod(iAnywhere.SyncApi.Contracts.Filter.eFilterType syncSdkFilterType,
            string customFilterName)
        {
            switch (syncSdkFilterType)
            {
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_BOOLEAN:
                    return FilteringMethod.ByBoolean;
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CHAR:
                    return FilteringMethod.ByText;
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_DATE:
                    // TYPE_DATE maps to instance counts, not to a date comparison; date
                    // comparisons use the custom ByDate filter instead.
                    return FilteringMethod.ByInstanceCount;
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_NUMERIC:
                    return FilteringMethod.ByNumericValue;
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CUSTOM:
                    // A custom filter is recognised only by its exact, case-sensitive name. Any
                    // other name, including an empty one, is logged and treated as ByCustomValue.
                    switch (customFilterName)
                    {
                        case CustomDateFilter:
                            return FilteringMethod.ByDate;
                        case CustomTimeFilter:
                            return FilteringMethod.ByTime;
                        case CustomDateTimeFilter:
                            return FilteringMethod.ByDateTime;
                        case CustomBooleanFilter:
                            return FilteringMethod.ByExtendedBoolean;
                        default:
                            LogService.Logger.ErrorFormat("Unsupported custom filter: {0}",
                                customFilterName);
                            return FilteringMethod.ByCustomValue;
                    }
                default:
                    LogService.Logger.ErrorFormat("Unsupported filter type: {0}",
                        syncSdkFilterType);
                    return FilteringMethod.Unknown;
            }
        }

        // Helper to map our definition FilteringMethod to eFilterType.
        // Native filter types map only partially to these and the remaining
        // ones map to eFilterType.TYPE_CUSTOM along with a customFilterName
        // string (which is returned).
        internal static iAnywhere.SyncApi.Contracts.Filter.eFilterType
            FilteringMethodToSyncSdkFilterType(FilteringMethod filteringMethod,
                out string customFilterName)
        {
            // The name stays empty for native types and for ByCustomValue. SetField writes it
            // through unchanged, so switching to a native method clears any previous custom name.
            customFilterName = "";
            switch (filteringMethod)
            {
                case FilteringMethod.ByBoolean:
                    return iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_BOOLEAN;
                case FilteringMethod.ByText:
                    return iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CHAR;
                case FilteringMethod.ByInstanceCount:
                    return iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_DATE;
                case FilteringMethod.ByNumericValue:
                    return iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_NUMERIC;
                case FilteringMethod.ByCustomValue:
                    return iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CUSTOM;
                case FilteringMethod.ByDate:
                    customFilterName = CustomDateFilter;
                    return iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CUSTOM;
                case FilteringMethod.ByTime:
                    customFilterName = CustomTimeFilter;
                    return iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CUSTOM;
                case FilteringMethod.ByDateTime:
                    customFilterName = CustomDateTimeFilter;
                    return iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CUSTOM;
                case FilteringMethod.ByExtendedBoolean:
                    customFilterName = CustomBooleanFilter;
                    return iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CUSTOM;
                default:
                    // An unmapped method, including Unknown, yields the out-of-range type -1.
                    // SetField stores that value, and reading FilterMethod back then logs and
                    // reports Unknown.
                    return (iAnywhere.SyncApi.Contracts.Filter.eFilterType)(-1);
            }
        }

        // Helper method to determine what type of filtering is supported
        // for a given data type. Some of this is hardcoded similar to the 
        // fact that certain of the PI desktop filtering methods are fixed
        // to be used for only certain items. This is reminiscent of table
        // name mappings which are listed explicitly.
        public static List<FilteringMethod> GetFilteringMethods(FilterFieldInfo.DataType dataType)
        {
            // An unmatched data type yields an empty list, never null. Each listed type yields
            // exactly one method.
            List<FilteringMethod> filteringMethods = new List<FilteringMethod>();
            switch (dataType)
            {
                case FilterFieldInfo.DataType.Integer:
                case FilterFieldInfo.DataType.Float:
                    filteringMethods.Add(FilteringMethod.ByNumericValue);
                    break;
                case FilterFieldInfo.DataType.Boolean:
                    filteringMethods.Add(FilteringMethod.ByExtendedBoolean);
                    break;
                case FilterFieldInfo.DataType.Text:
                    filteringMethods.Add(FilteringMethod.ByText);
                    break;
                case FilterFieldInfo.DataType.Date:
                    filteringMethods.Add(FilteringMethod.ByDate);
                    break;
                case FilterFieldInfo.DataType.Time:
                    filteringMethods.Add(FilteringMethod.ByTime);
                    break;
                case FilterFieldInfo.DataType.DateTime:
                    filteringMethods.Add(FilteringMethod.ByDateTime);
                    break;
            }
            return filteringMethods;
        }

        // Sets identity of the data object field in the PI database
        // that this filter will operate on. The filteringMethod
        // parameter identifies how this comparison will be carried out
        // and corresponds exactly to FilterInfo.FilteringMethod
        // property.
        public void SetField(FilterFieldInfo fieldInfo, FilteringMethod filteringMethod)
        {
            ValidateState();
            // fieldInfo is dereferenced without a null check, so a null argument surfaces as a
            // NullReferenceException rather than an ArgumentException.
            if (!fieldInfo.Valid)
            {
                throw new ArgumentException("Invalid field info");
            }
            // The field identity is written before the type. An invalid method still overwrites
            // the field, the type and the custom name.
            SyncSdkFilter.FieldId = fieldInfo.FieldId;
            SyncSdkFilter.FieldName = fieldInfo.FieldName;
            string customFilterName;
            // Type and CustomFilterName are set together because FilterMethod is recovered from
            // the pair. For example, ByDate is stored as TYPE_CUSTOM with the name "TORRORA Date
            // Filter".
            SyncSdkFilter.Type = FilteringMethodToSyncSdkFilterType(filteringMethod,
                out customFilterName);
            SyncSdkFilter.CustomFilterName = customFilterName;
        }

        // Determines what operator to apply for the comparison
        // indicated by FilterMethod property. This determionation is
        // made without regard to whether the specified operator is
        // valid for the given filtering method; this is the caller's
        // responsibility.
        public FilterOperatorInfo FieldOperator
        {
            get
            {
                // Default value
                ValidateState();
                iAnywhere.SyncApi.Contracts.Filter.eComparisonOperator compOp =
                    SyncSdkFilter.ComparisonOperator;
                // Only the four custom-backed methods keep their operator in a custom property.
                // For every other method, the native ComparisonOperator is returned as read.
                switch (FilterMethod)
                {
                    case FilteringMethod.ByDate:
                    case FilteringMethod.ByTime:
                    case FilteringMethod.ByDateTime:
                    case FilteringMethod.ByExtendedBoolean:
                        if (SyncSdkFilter.CustomFilterProperties.ContainsKey(CustomPropertyOperator))
                        {
                            try
                            {
                                // The stored name is parsed case-insensitively. If parsing fails,
                                // the error is logged and the native ComparisonOperator read above
                                // is kept, so a corrupt property never throws from this getter.
                                compOp = (iAnywhere.SyncApi.Contracts.Filter.eComparisonOperator)
                                    Enum.Parse(typeof(iAnywhere.SyncApi.Contracts.Filter.eComparisonOperator),
                                    SyncSdkFilter.CustomFilterProperties[CustomPropertyOperator], true);
                            }
                            catch (Exception exception)
                            {
                                LogService.Logger.Error(exception);
                            }
                        }
                        break;
                }
                return new FilterOperatorInfo(compOp);
            }
            set
            {
                ValidateState();
                // Remove existing entry if it exists. We do this because we will
                // selectively set this custom property only for the filters for
                // which it is needed.
                if (SyncSdkFilter.CustomFilterProperties.ContainsKey(CustomPropertyOperator))
                {
                    SyncSdkFilter.CustomFilterProperties.Remove(CustomPropertyOperator);
                }
                FilterOperatorInfo foi = value;
                // A null value becomes the out-of-range operator -1. For custom-backed methods,
                // Enum.GetName then yields null for that value and stores it as the property.
                iAnywhere.SyncApi.Contracts.Filter.eComparisonOperator compOp = (null != foi ?
                    foi.ComparisonOperator : (iAnywhere.SyncApi.Contracts.Filter.eComparisonOperator)(-1));
                // FilterMethod is derived from the current Type and CustomFilterName, so SetField
                // has to run before this setter for the operator to be mirrored into the custom
                // property.
                switch (FilterMethod)
                {
                    // Handle special case of custom filter for which ComparisonOperator
                    // is not set because we need to replicate native filter sync behavior
                    // for desktop filtering. Also, retain this operator as a custom
                    // property as well so that we can retrieve it at a later time. Note
                    // that repeatedly remove and set this property so that it will not
                    // show up in the DS/UTP filter configuration UI.
                    case FilteringMethod.ByDate:
                    case FilteringMethod.ByTime:
                    case FilteringMethod.ByDateTime:
                    case FilteringMethod.ByExtendedBoolean:
                        SyncSdkFilter.CustomFilterProperties[CustomPropertyOperator] =
                            Enum.GetName(typeof(iAnywhere.SyncApi.Contracts.Filter.eComparisonOperator),
                                compOp);
                        break;
                }
                // The native operator is always written as well, whichever method applies.
                SyncSdkFilter.ComparisonOperator = compOp;
            }
        }

        // Determines the boolean value to use for certain boolean
        // filter types.
        public bool BoolOperand
        {
            get
            {
                ValidateState();
                // Special case handling for custom Boolean filter
                if (SyncSdkFilter.Type == iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CUSTOM)
                {
                    bool value = false;
                    if (GetCustomProperty(CustomPropertyBoolValue, out value))
                    {
                        return value;
                    }
                }
                // Only a BoolData of exactly 1 counts as true; zero or any other integer reads as
                // false.
                return (1 == SyncSdkFilter.BoolData ? true : false);
            }
            set
            {
                ValidateState();
                // Special case handling for custom Boolean filter
                if (SyncSdkFilter.Type == iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CUSTOM)
                {
                    SetCustomProperty(CustomPropertyBoolValue, value);
                    return;
                }
                SyncSdkFilter.BoolData = (value ? 1 : 0);
            }
        }

        // Determines the text value to use for the comparison operator as
        // supplied by the FieldOperator property
        public string TextOperand
        {
            get
            {
                ValidateState();
                return SyncSdkFilter.Text;
            }
            set
            {
                ValidateState();
                SyncSdkFilter.Text = value;
            }
        }

        // Determines the numeric value to use for the comparison operator as
        // supplied by the FieldOperator property
        public double NumericOperand
        {
            get
            {
                ValidateState();
                return SyncSdkFilter.NumericData;
            }
            set
            {
                ValidateState();
                SyncSdkFilter.NumericData = value;
            }
        }

        // Determines the Date/Time value to use for the comparison operator as
        // supplied by the FieldOperator property
        public DateTime DateTimeFromOperand
        {
            get
            {
                ValidateState();
                // Default value
                DateTime value = SyncSdkFilter.From;

                // In case the the DS retains a more precise value for From date/time, use
                // the custom property value that contains the (full) from date/time value.
                DateTime dateTimeValue;
                // The custom property is preferred over the native From because it was written
                // with full precision. It is parsed with the same en-US provider that wrote it,
                // since a different culture could misread day and month or fail to parse. If
                // parsing fails, the native value is used silently.
                if (SyncSdkFilter.CustomFilterProperties.ContainsKey(CustomPropertyFromDateTime) &&
                    DateTime.TryParse(SyncSdkFilter.CustomFilterProperties[CustomPropertyFromDateTime],
                        CustomFilterDateTimeFormatProvider, DateTimeStyles.None, out dateTimeValue))
                {
                    value = dateTimeValue;
                }
                return value;
            }
            set
            {
                ValidateState();

                // Retain the full date/time value in a custom property since the DS
                // managed model "truncates" milliseconds from the Filter.From property.
                // This is so we can retain the from (date/time) used for time based
                // filtering between filtering sessions between JDE and PI.
                SyncSdkFilter.From = value;
                // The existing entry is removed and then re-added instead of only being
                // overwritten, matching the pattern used for the other custom properties.
                if (SyncSdkFilter.CustomFilterProperties.ContainsKey(CustomPropertyFromDateTime))
                {
                    SyncSdkFilter.CustomFilterProperties.Remove(CustomPropertyFromDateTime);
                }
                // The value is written with the en-US general format, and this text must stay
                // readable by the TryParse in the getter above. Changing either the format or the
                // provider breaks values already stored by earlier sessions.
                SyncSdkFilter.CustomFilterProperties[CustomPropertyFromDateTime] =
                    value.ToString(CustomFilterDateTimeFormatProvider);
            }
        }

        // Determines the Date/Time value to use for the comparison operator as
        // supplied by the FieldOperator property
        public DateTime DateTimeToOperand
        {
            get
            {
                ValidateState();
                // Default value

                DateTime value = SyncSdkFilter.To;

                // In case the the DS retains a more precise value for To date/time, use
                // the custom property value that contains the (full) to date/time value.
                DateTime dateTimeValue;
                // This mirrors DateTimeFromOperand: the full-precision custom property wins, and
                // the native To is the fallback when the key is absent or unparsable.
                if (SyncSdkFilter.CustomFilterProperties.ContainsKey(CustomPropertyToDateTime) &&
                    DateTime.TryParse(SyncSdkFilter.CustomFilterProperties[CustomPropertyToDateTime],
                    CustomFilterDateTimeFormatProvider, DateTimeStyles.None, out dateTimeValue))
                {
                    value = dateTimeValue;
                }
                return value;
            }
            set
            {
                ValidateState();

                // Retain the full date/time value in a custom property since the DS
                // managed model "truncates" milliseconds from the Filter.To property.
                // This is so we can retain the to (date/time) used for time based
                // filtering between filtering sessions between JDE and PI.
                SyncSdkFilter.To = value;
                if (SyncSdkFilter.CustomFilterProperties.ContainsKey(CustomPropertyToDateTime))
                {
                    SyncSdkFilter.CustomFilterProperties.Remove(CustomPropertyToDateTime);
                }
                // The write has to stay in the same en-US format that the getter's TryParse reads
                // back.
                SyncSdkFilter.CustomFilterProperties[CustomPropertyToDateTime] =
                    value.ToString(CustomFilterDateTimeFormatProvider);
            }
        }

        // If True, causes the time filter (ByDateTime FilteringMethod) to 
        // calculate the "from" time value using the current time.
        public bool FromCurrentOperand
        {
            get
            {
                bool value = false;
                // An absent key reads as false, which is the same thing SetCustomProperty stores
                // for false.
                if (GetCustomProperty(CustomPropertyFromCurrent, out value))
                {
                    return value;
                }
                return false;
            }
            set
            {
                SetCustomProperty(CustomPropertyFromCurrent, value);
            }
        }

        // If set to True, causes the current filter expression to be
        // evaluated/applied to internal objects, that is, objects that
        // are not directly visible to the user. If not set, the filter
        // is evaluated/applied to objects that are directly visible to
        // the user.
        public bool Internal
        {
            get
            {
                bool value = false;
                if (GetCustomProperty(CustomPropertyInternal, out value))
                {
                    return value;
                }
                return false;
            }
            set
            {
                SetCustomProperty(CustomPropertyInternal, value);
            }
        }

        // Allows the setting/retrieval of a custom value that identifies
        // the creator of this filter. This would typically be a string
        // unique to this application instance.
        public string Creator
        {
            get
            {
                string value;
                // When the key is absent, this returns the empty string set by GetCustomProperty
                // rather than null.
                GetCustomProperty(CustomPropertyCreator, out value);
                return value;
            }
            set
            {
                SetCustomProperty(CustomPropertyCreator, value);
            }
        }

        // We cannot add internal properties to DSAPI filter definitions, so
        // we use a facility on the DSAPI object model to add custom properties
        // which we use internally. These methods retrieve and set these
        // custom properties.
        internal bool GetCustomProperty(string name, out bool value)
        {
            ValidateState();
            value = false;
            if (SyncSdkFilter.CustomFilterProperties.ContainsKey(name))
            {
                // Only the exact string "1" reads as true; any other stored text, including "0" or
                // "true", gives false while the method still returns true because the key exists.
                value = (SyncSdkFilter.CustomFilterProperties[name] == "1");
                return true;
            }
            return false;
        }
        internal void SetCustomProperty(string name, bool value)
        {
            ValidateState();
            // Remove existing custom property entry
            if (SyncSdkFilter.CustomFilterProperties.ContainsKey(name))
            {
                SyncSdkFilter.CustomFilterProperties.Remove(name);
            }

            // Only set a custom property if value true. Mandatory false
            // custom property values resulted in an DSAPI critical error
            // within the DS managed object model.
            if (value)
            {
                SyncSdkFilter.CustomFilterProperties[name] = "1";
            }
        }
        internal bool GetCustomProperty(string name, out string value)
        {
            ValidateState();
            // An absent key gives an empty string and a false result. A key that is present
            // returns its stored text, which may itself be null.
            value = "";
            if (SyncSdkFilter.CustomFilterProperties.ContainsKey(name))
            {
                value = SyncSdkFilter.CustomFilterProperties[name];
                return true;
            }
            return false;
        }
        internal void SetCustomProperty(string name, string value)
        {
            ValidateState();
            // Remove existing custom property entry
            if (SyncSdkFilter.CustomFilterProperties.ContainsKey(name))
            {
                SyncSdkFilter.CustomFilterProperties.Remove(name);
            }
            // The value is stored as given, including null or empty; unlike the bool overload,
            // nothing is skipped.
            SyncSdkFilter.CustomFilterProperties[name] = value;
        }

        /// <summary>
        /// This unlike the public members, this checks validity directly instead of calling
        /// ValidateState. For custom filters, operands come out in the dictionary's enumeration
        /// order and include every stored property value, such as Operator or DateTimeFrom, not
        /// just an operand.
        /// </summary>
        private List<object> GetOperands()
        {
            if (null == SyncSdkFilter)
            {
                throw new InvalidOperationException("Invalid object");
            }
            List<object> operands = null;

            operands = new List<object>();

            switch (SyncSdkFilter.Type)
            {
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_BOOLEAN:
                    operands.Add(SyncSdkFilter.BoolData);
                    break;
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_DATE:
                    // The order is future count first, then past count, which is the same order
                    // SetOperands expects.
                    operands.Add(SyncSdkFilter.FutureInstanceCount);
                    operands.Add(SyncSdkFilter.PastInstanceCount);
                    break;
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CHAR:
                    operands.Add(SyncSdkFilter.Text);
                    break;
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_NUMERIC:
                    operands.Add(SyncSdkFilter.NumericData);
                    break;
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CUSTOM:
                    if (null != SyncSdkFilter.CustomFilterProperties)
                    {
                        foreach (KeyValuePair<string, string> keyValuePair in
                            SyncSdkFilter.CustomFilterProperties)
                        {
                            operands.Add(keyValuePair.Value);
                        }
                    }
                    break;
            }
            return operands;
        }

        private void SetOperands(List<object> operands)
        {
            if (null == SyncSdkFilter)
            {
                throw new InvalidOperationException("Invalid object");
            }

            Dictionary<string, string> customProperties = null;
            switch (SyncSdkFilter.Type)
            {
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_BOOLEAN:
                    // Each native type demands an exact count and an exact boxed type. For
                    // example, a boxed int for TYPE_NUMERIC is rejected because it is not a
                    // double.
                    if (null == operands || operands.Count != 1 || !(operands[0] is bool))
                    {
                        throw new ArgumentException(
                            "A bool type operand is required");
                    }
                    SyncSdkFilter.BoolData = ((bool)operands[0]) ? 1 : 0;
                    break;
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_DATE:
                    // Both values must be boxed ints: index 0 is the future count and index 1 is
                    // the past count.
                    if (null == operands || operands.Count != 2 ||
                        !(operands[0] is int) || !(operands[1] is int))
                    {
                        throw new ArgumentException(
                            "Two int type operands are required - for future and past instance counts respectively");
                    }
                    SyncSdkFilter.FutureInstanceCount = (int)operands[0];
                    SyncSdkFilter.PastInstanceCount = (int)operands[1];
                    break;
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CHAR:
                    if (null == operands || operands.Count != 1 || !(operands[0] is string))
                    {
                        throw new ArgumentException(
                            "A string type operand is required");
                    }
                    SyncSdkFilter.Text = (string)operands[0];
                    break;
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_NUMERIC:
                    if (null == operands || operands.Count != 1 || !(operands[0] is double))
                    {
                        throw new ArgumentException(
                            "A double (numeric) type operand is required");
                    }
                    SyncSdkFilter.NumericData = (double)operands[0];
                    break;
                case iAnywhere.SyncApi.Contracts.Filter.eFilterType.TYPE_CUSTOM:
                    switch (SyncSdkFilter.CustomFilterName)
                    {
                        case CustomDateFilter:
                        case CustomTimeFilter:
                        case CustomDateTimeFilter:
                            if (null == operands || operands.Count != 1 || !(operands[0] is string))
                            {
                                throw new ArgumentException(
                                    "A string type operand containing the date or time value is required");
                            }
                            // The dictionary built here is local and is not assigned to the
                            // filter.
                            customProperties = new Dictionary<string, string>();
                            customProperties.Add("operand", operands[0] as string);
                            break;
                        default:
                            // The custom Boolean filter and unnamed custom filters have no operand
                            // form here and always throw.
                            throw new InvalidOperationException("Unsupported custom filter type");
                    }
                    break;
                default:
                    throw new ArgumentException(
                        "Object contains an supported filter type");
            }
        }

        // An object is considered to be in an valid state only if:
        // - It contains a valid SyncSdkFilter object.

        // Describes the type of comparison this filter will perform
        public enum FilteringMethod
        {
            // Not one of the below predefined filtering methods; a custom
            // filter (or custom filter type)
            Unknown = -1,
            // Compare against text value using the comparison operator identified by the operator property.
            ByText = 2,
            // Items with a true/false property value (corresponding to FilterFieldInfo.DataType.Boolean).
            ByBoolean = 3,
            // Items with a future/past instance constraints (e.g., a range of no older than today - 30 days to no younger than
            // today + 60 days. Both the data might be required.
            ByInstanceCount = 1,
            // Items with an value assigned to a property like PreferenceNumber.
            ByNumericValue = 6,
            // Items with a value assigned to a property whose evaluation is handled by BB managed code
            // (when running in the DS process).
            ByCustomValue = 7,
            // Items with a date (time part is uninteresting and ignored) after or before another date.
            ByDate = 65536,
            // Items with an "Zulu" time, that is, time is actually the time since start of day (eg. 10:32:20.1215).
            ByTime = 65537,
            // Items with a date and a time (eg. 07/12/2006 10:32:20), typically used to implement custom date filter.
            ByDateTime = 65538,
            // Items with a boolean value, typically used to implement the custom boolean filter.
            ByExtendedBoolean = 65539,

            // Names the organizer uses (PiFilteringMethod has the same values).
            TEXT = ByText, BOOLEAN = ByBoolean, NumericSelect = ByNumericValue,
            DATE_EXACT = ByDate, TIME_EXACT = ByTime, DATETIME_EXACT = ByDateTime, BOOLEAN_EXACT = ByExtendedBoolean,
        }
    }
}
