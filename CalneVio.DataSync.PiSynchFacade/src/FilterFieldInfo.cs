/*
 * Wraps SyncApi filter fields and comparison operators in facade types, and lists the filtering
 * methods, operators and named values a field offers. FilterFieldInfo holds a FilterField that may
 * be null, and each of its members that reads the field throws InvalidOperationException when it
 * is. The field's DataType drives the lookups: GetAvailableFilteringMethods asks FilterInfo, while
 * GetAvailableFieldOperators asks FilterOperatorInfo for operators and then for value operators.
 * Conversions between the facade and SDK enums are plain numeric casts, so the member values on
 * both sides must stay aligned.
 */
using System;
using System.Collections.Generic;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.General;
using System.Xml.Serialization;
using CalneVio.Services.Logging;
using CalneVio.DataSync.PiSynchFacade.Resources;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// An instance built around a null FilterField is allowed, and it reports Valid as false.
    /// </summary>
    public class FilterFieldInfo
    {
        /// <summary>
        /// FieldType and FieldDataTypeToSyncSdkFieldType cast by number, so these values must equal
        /// the matching FilterField.eFieldType values.
        /// </summary>
        public enum DataType
        {
            Integer = 1,
            Float = 2,
            Boolean = 3,
            Text = 4,
            Date = 5,
            Time = 6,
            DateTime = 7
        }

        private FilterField _filterField;

        /// <summary>
        /// Null is accepted here and gives an object whose Valid is false.
        /// </summary>
        internal FilterFieldInfo(FilterField syncSdkFilterField)
        {
            this.SyncSdkFilterField = syncSdkFilterField;
        }

        internal FilterField SyncSdkFilterField
        {
            get
            {
                return _filterField;
            }
            private set
            {
                _filterField = value;
            }
        }

        public bool Valid
        {
            get
            {
                return (SyncSdkFilterField != null);
            }
        }

        public string FieldId
        {
            get
            {
                if (SyncSdkFilterField != null)
                {
                    return this.SyncSdkFilterField.GetId();
                }
                else
                {
                    throw new InvalidOperationException("Invalid object");
                }
            }
        }
 
        public string FieldName
        {
            get
            {
                if (SyncSdkFilterField != null)
                {
                    // The name is whatever the SDK field's ToString returns.
                    return SyncSdkFilterField.ToString();
                }
                else
                {
                    throw new InvalidOperationException("Invalid object");
                }
            }
        }

        public DataType FieldType
        {
            get
            {
                if (SyncSdkFilterField != null)
                {
                    return SyncSdkFieldTypeToFieldDataType(this.SyncSdkFilterField.GetFieldType());
                }
                else
                {
                    throw new InvalidOperationException("Invalid object");
                }
            }
        }

        internal static FilterField.eFieldType FieldDataTypeToSyncSdkFieldType(DataType dataType)
        {
            try
            {
                // The cast keeps the number, so DataType.Date (5) becomes the eFieldType whose
                // value is 5.
                return (FilterField.eFieldType)dataType;
            }
            catch (Exception e)
            {
                LogService.Logger.Error(e);
            }
            throw new ArgumentException("Unsupported filter field type");
        }

        internal static DataType SyncSdkFieldTypeToFieldDataType(FilterField.eFieldType syncSdkFieldType)
        {
            try
            {
                // The same numeric cast in the other direction, so an SDK type value of 4 comes
                // back as DataType.Text.
                return (DataType)syncSdkFieldType;
            }
            catch (Exception e)
            {
                LogService.Logger.Error(e);
            }
            throw new ArgumentException("Unsupported filter field type");
        }

        public List<FilterInfo.FilteringMethod> GetAvailableFilteringMethods()
        {
            // For example, a Date field yields a single ByDate entry, and a type outside the seven
            // DataType values yields an empty list.
            return FilterInfo.GetFilteringMethods(this.FieldType);
        }

        /// <summary>
        /// Builds one FilterOperatorInfo for each pairing of a field operator with a value
        /// operator. GetFieldValueOperators returns only None, so each operator appears once,
        /// paired with None. Returns null, not an empty list, when the type has no operators.
        /// </summary>
        public List<FilterOperatorInfo> GetAvailableFieldOperators()
        {
            List<FilterOperatorInfo> filterOperators = null;

            List<FilterOperatorInfo.FieldOperator> fieldOperators = FilterOperatorInfo.GetFieldOperators(this.FieldType);
            if (fieldOperators != null && fieldOperators.Count > 0)
            {
                filterOperators = new List<FilterOperatorInfo>();
                foreach (FilterOperatorInfo.FieldOperator fieldOperator in fieldOperators)
                {
                    List<FilterOperatorInfo.FieldValueOperator> fieldValueOperators = FilterOperatorInfo.GetFieldValueOperators(this.FieldType, fieldOperator);
                    if (fieldValueOperators != null && fieldValueOperators.Count > 0)
                    {
                        foreach (FilterOperatorInfo.FieldValueOperator valueOperator in fieldValueOperators)
                        {
                            filterOperators.Add(new FilterOperatorInfo(fieldOperator, valueOperator));
                        }
                    }
                }
            }

            return filterOperators;
        }

        private static bool IsFieldTypeOf(int fieldFlags, int fieldType)
        {
            // True only when every bit of fieldType is also set in fieldFlags, whatever extra bits
            // there are. For example, flags 215 contain all the bits of 211 (215 & 211 == 211), so
            // the test passes.
            return ((fieldFlags & fieldType) == fieldType);
        }

        public Dictionary<string, object> GetAvailableFieldValues()
        {
            Dictionary<string, object> valueNames = null;

            // get value names if field has value label(s)
            if (this.SyncSdkFilterField != null)
            {
                int fieldFlags = this.SyncSdkFilterField.GetFlags();
                // The 211 test runs first, so flags that contain the bits of both 211 and 204 get
                // the completion-status labels.
                if (IsFieldTypeOf(fieldFlags, 211))
                {
                    // Keys are localized display strings and values are boxed ints; the result
                    // stays null when neither flag test passes.
                    valueNames = new Dictionary<string, object>()
                        {
                            {Language.CompletionStatus_NotStarted, 0},
                            {Language.CompletionStatus_InProgress, 2},
                            {Language.CompletionStatus_Completed, 4},
                            {Language.CompletionStatus_Waiting, 6},
                            {Language.CompletionStatus_Deferred, 8}
                        };
                }
                else if (IsFieldTypeOf(fieldFlags, 204))
                {
                    valueNames = new Dictionary<string, object>()
                        {
                            {Language.Priority_High, 2},
                            {Language.Priority_Normal, 1},
                            {Language.Priority_Low, 0}
                        };
                }
                return valueNames;
            }
            else
            {
                throw new InvalidOperationException("Invalid object");
            }
        }
    }

    /// <summary>
    /// Pairs a facade comparison operator with a value operator; ComparisonOperator converts the
    /// first back to the SDK enum.
    /// </summary>
    public class FilterOperatorInfo
    {
        /// <summary>
        /// Values are cast to and from Filter.eComparisonOperator, so each one must equal its SDK
        /// counterpart. A null operator set through FilterInfo.FieldOperator is stored as -1 and
        /// reads back as IsInvalid.
        /// </summary>
        public enum FieldOperator
        {
            IsInvalid = -1,
            IsEqual = 0,
            IsNotEqual = 1,
            Contains = 2,
            DoesNotContain = 3,
            IsLessThan = 4,
            IsGreaterThan = 5,
            IsLessThanOrEqual = 6,
            IsGreaterThanOrEqual = 7,
            IsBefore = 8,
            IsAfter = 9,
            IsInRange = 10,
            IsBoolean = 11,
            IsEmpty = 12,
            IsNotEmpty = 13,
        }

        public enum FieldValueOperator
        {
            None,
            AllOf,
            AnyOf,
        }

        public FilterOperatorInfo(FieldOperator fieldOperator, FieldValueOperator valueOperator)
        {
            this.DataOperator = fieldOperator;
            this.DataContentOperator = valueOperator;
        }

        /// <summary>
        /// The value operator is fixed at None for operators read from the SDK.
        /// </summary>
        internal FilterOperatorInfo(Filter.eComparisonOperator comparisonOperator)
        {
            this.DataOperator = SyncSdkFilterComparisionOperatorToFieldOperator(comparisonOperator);
            this.DataContentOperator = FieldValueOperator.None;
        }

        public FieldOperator DataOperator { get; set; }

        public FieldValueOperator DataContentOperator { get; set; }

        public static List<FieldOperator> GetFieldOperators(FilterFieldInfo.DataType dataType)
        {
            // Stays null if dataType matches none of the cases below, which gives an empty result
            // list.
            List<FilterOperator> operatorList = null;

            switch (dataType)
            {
                case FilterFieldInfo.DataType.Integer:
                case FilterFieldInfo.DataType.Float:
                    // Integer and Float share the SDK's NUMBER operator set.
                    operatorList = Filter.GetOperatorsForType(Filter.eFilterType.NUMBER);
                    break;

                case FilterFieldInfo.DataType.Boolean:
                    operatorList = Filter.GetOperatorsForType(Filter.eFilterType.BOOLEAN);
                    // When the SDK offers no Boolean operators, IS_EQUAL alone is used, so a
                    // Boolean field still has one operator.
                    if (operatorList == null || operatorList.Count == 0)
                    {
                        operatorList = new List<FilterOperator>() { new FilterOperator(Filter.eComparisonOperator.IS_EQUAL) };
                    }
                    break;

                case FilterFieldInfo.DataType.Text:
                    operatorList = Filter.GetOperatorsForType(Filter.eFilterType.TEXT);
                    break;

                case FilterFieldInfo.DataType.Date:
                case FilterFieldInfo.DataType.Time:
                case FilterFieldInfo.DataType.DateTime:
                    operatorList = Filter.GetOperatorsForType(Filter.eFilterType.DATETIME);
                    // Date, Time and DateTime fall back to IS_BEFORE and IS_AFTER when the SDK
                    // list is null or empty; Text has no such fallback.
                    if (operatorList == null || operatorList.Count == 0)
                    {
                        operatorList = new List<FilterOperator>() { new FilterOperator(Filter.eComparisonOperator.IS_BEFORE), new FilterOperator(Filter.eComparisonOperator.IS_AFTER) };
                    }
                    break;
            }

            List<FieldOperator> fieldOperators = new List<FieldOperator>();
            if (operatorList != null)
            {
                foreach (FilterOperator filterOperator in operatorList)
                {
                    fieldOperators.Add(SyncSdkFilterOperatorToFieldOperator(filterOperator));
                }
            }

            // Always a list, possibly empty, whereas GetAvailableFieldOperators returns null when
            // nothing is found.
            return fieldOperators;
        }

        public static List<FieldValueOperator> GetFieldValueOperators(FilterFieldInfo.DataType dataType, FilterOperatorInfo.FieldOperator fieldOperator)
        {
            // Both arguments are ignored; the result is always a one-item list holding None.
            return new List<FieldValueOperator>() { FieldValueOperator.None };
        }

        internal static FieldOperator SyncSdkFilterOperatorToFieldOperator(FilterOperator filterOperator)
        {
            return SyncSdkFilterComparisionOperatorToFieldOperator(filterOperator.Operator);
        }

        internal Filter.eComparisonOperator ComparisonOperator
        {
            get
            {
                return FieldOperatorToSyncSdkFilterComparisionOperator(this.DataOperator);
            }
        }

        internal static FieldOperator SyncSdkFilterComparisionOperatorToFieldOperator(Filter.eComparisonOperator comparisionOperator)
        {
            try
            {
                // A numeric cast, so the SDK operator whose value is 4 becomes IsLessThan and -1
                // becomes IsInvalid.
                return (FieldOperator)comparisionOperator;
            }
            catch (Exception e)
            {
                LogService.Logger.Error(e);
            }
            throw new ArgumentException("Unsupported filter comparision operator");
        }

        internal static Filter.eComparisonOperator FieldOperatorToSyncSdkFilterComparisionOperator(FilterOperatorInfo.FieldOperator fieldOperator)
        {
            try
            {
                // The reverse cast, so IsAfter (9) becomes the SDK operator whose value is 9.
                return (Filter.eComparisonOperator)fieldOperator;
            }
            catch (Exception e)
            {
                LogService.Logger.Error(e);
            }
            throw new ArgumentException("Unsupported filter field operator");
        }
    }
}
