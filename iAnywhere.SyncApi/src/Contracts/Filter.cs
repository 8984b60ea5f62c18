/*
 * Holds one synchronization filter for a contract as a plain data object and renders it as text. A
 * filter is built either empty from a contract id, where SetDefaults puts every field at a
 * sentinel value, or from an engine IRFilter, where SetEngineFilterValues then copies only the
 * fields that belong to that filter's type. The Type property decides which other fields carry
 * meaning: ToString, and FilterList.Save in the same namespace, branch on it to choose Text,
 * NumericData, BoolData, the instance counts, or the custom name and properties. Static helpers
 * list the operators and types offered to callers and map enum values to display names.
 */
namespace iAnywhere.SyncApi.Contracts
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;
    using NorriRix;
    
    /// <summary>
    /// This class represents a filter.  A filter is similar to a UI widget which 
    /// defines what a particular synchronization  task from your custom application 
    /// will send and/or receive during a synchronization session.
    /// </summary>
    public class Filter
    {
        #region Enumerations

        /// <summary>
        /// eFilterType
        /// 
        /// Lists the different types of filters
        /// </summary>
        public enum eFilterType
        {
            /// <summary>
            /// Invalid is the default type from SetDefaults. ToString, GetFilterTypeName and
            /// FilterList.Save treat it like any value with no case of its own.
            /// </summary>
            Invalid = -1,
            Mail = 0,
            Instance = 1,
            Text = 2,
            Boolean = 3,
            FileSize = 4,
            FileType = 5,
            Numeric = 6,
            Custom = 7,
            // Names the organizer facade uses for the same types.
            TYPE_DATE = Instance, TYPE_CHAR = Text, TYPE_BOOLEAN = Boolean, TYPE_NUMERIC = Numeric, TYPE_CUSTOM = Custom,
            /// <summary>
            /// The alias names share values with the primary members, so TYPE_DATE, DATETIME and
            /// Instance are the same value. A switch on the primary names handles them, and
            /// GetFilterTypeName(TYPE_DATE) returns "Instance".
            /// </summary>
            TEXT = Text, NUMBER = Numeric, BOOLEAN = Boolean, DATETIME = Instance
        };

        /// <summary>
        /// eAndOrOperators
        /// 
        /// Lists available operators for filters
        /// </summary>
        public enum eAndOrOperators
        {
            /// <summary>
            /// eNONE is the default. GetStringArray shows it as "And", because only eOR gets a
            /// separate label.
            /// </summary>
            eNONE = -1,
            eAND = 0,
            eOR = 1,
            /// <summary>
            /// These aliases are equal to the e-prefixed members, so comparisons and casts treat
            /// them identically.
            /// </summary>
            Unknown = eNONE, AND = eAND, OR = eOR
        };

        /// <summary>
        /// eComparisonOperator
        /// 
        /// Lists available comparison operators
        /// </summary>
        public enum eComparisonOperator
        {
            /// <summary>
            /// eNA is the operator a new filter starts with. Boolean and Instance filters keep it
            /// because SetEngineFilterValues never reads an operator for those types.
            /// </summary>
            eNA = -1,
            eEQ = 0,
            eNE = 1,
            eCT = 2,
            eNC = 3,
            eLT = 4,
            eGT = 5,
            eLE = 6,
            eGE = 7,
            eBF = 8,
            eAF = 9,
            eRG = 10,
            eBL = 11,
            eVD = 12,
            eNV = 13,
            /// <summary>
            /// The numbering puts eLT, eGT, eLE and eGE at 4 to 7. The numeric value is what
            /// FilterList casts to short or int for the engine, so the order here must not be
            /// changed.
            /// </summary>
            IS_EQUAL = eEQ, IS_BEFORE = eBF, IS_AFTER = eAF
        };
        #endregion

        #region Variables

        /// <summary>
        /// _ContractId can be set only through a constructor. No setter exists.
        /// </summary>
        private int _ContractId;
        private string _FieldName;
        private string _FieldId;
        /// <summary>
        /// _FieldType and _FieldFlags are never filled from the engine here. They default to 0, and
        /// FilterList.AddCustomFilter passes them to AddCustom.
        /// </summary>
        private int _FieldType;
        private int _FieldFlags;
        private double _NumericData;
        private string _Text;
        /// <summary>
        /// _BoolData uses -1 for unset. ToString treats only 1 as true, so both 0 and -1 read as
        /// "Is False".
        /// </summary>
        private int _BoolData;
        private int _FileSize;
        private int _FileType;
        private System.DateTime _From;
        private System.DateTime _To;
        /// <summary>
        /// -1 in either instance count means "all" on that side, as ToString and the engine
        /// comments show.
        /// </summary>
        private int _FutureInstanceCount;
        private int _PastInstanceCount;
        private eFilterType _Type;
        private eAndOrOperators _AndOrOperator;
        private eComparisonOperator _ComparisonOperator;
        private int _Contains;
        private int _ApplyToRecurAlone;
        private string _CustomFilterName;
        /// <summary>
        /// The dictionary is created once in SetDefaults and reused. For custom filters it is
        /// cleared and refilled rather than replaced.
        /// </summary>
        private Dictionary<String,String> _CustomFilterProperties;
        #endregion

        #region Public Properties
        /// <summary>
        /// The default is eNONE. For Text, Boolean, Numeric and Custom filters it is loaded from
        /// the engine.
        /// </summary>
        public eAndOrOperators AndOrOperator
        {
            get
            {
                return _AndOrOperator;
            }
            set
            {
                _AndOrOperator = value;
            }
        }
        public int ApplyToRecurALone
        {
            get
            {
                return _ApplyToRecurAlone;
            }
            set
            { 
                _ApplyToRecurAlone = value;
            }
        }
        /// <summary>
        /// Set 1 for true. ToString reports any other value as false.
        /// </summary>
        public int BoolData
        {
            get
            {
                return _BoolData;
            }
            set
            {
                _BoolData = value;
            }
        }
        /// <summary>
        /// Only Text, Numeric and Custom filters load this from the engine or send it back through
        /// FilterList.Save.
        /// </summary>
        public eComparisonOperator ComparisonOperator
        {
            get
            {
                return _ComparisonOperator;
            }
            set
            {
                _ComparisonOperator = value;
            }
        }
        public int Contains
        {
            get
            {
                return _Contains;
            }
            set
            {
                _Contains = value;
            }
        }
        public int ContractId
        {
            get
            {
                return _ContractId;
            }
        }
        public string CustomFilterName
        {
            get
            {
                return _CustomFilterName;
            }
            set
            {
                _CustomFilterName = value;
            }
        }
        /// <summary>
        /// There is no setter, but the getter returns the live dictionary. Callers change custom
        /// properties by editing its entries, and FilterList.AddCustomFilter writes each pair to
        /// the engine on Save.
        /// </summary>
        public Dictionary<String,String> CustomFilterProperties
        {
            get
            {
                return _CustomFilterProperties;
            }
        }
        public string FieldId
        {
            get
            {
                return _FieldId;
            }
            set
            {
                _FieldId = value;
            }
        }
        /// <summary>
        /// Loaded filters get this name from FilterList.GetFieldName, which yields "Error" when the
        /// field lookup fails. The two-argument constructor leaves it null.
        /// </summary>
        public string FieldName
        {
            get
            {
                return _FieldName;
            }
            set
            {
                _FieldName = value;
            }
        }
        public int FieldType
        {
            get
            {
                return _FieldType;
            }
            set
            {
                _FieldType = value;
            }
        }
        public int FieldFlags
        {
            get
            {
                return _FieldFlags;
            }
            set
            {
                _FieldFlags = value;
            }
        }
        public int FileSize
        {
            get
            {
                return _FileSize;
            }
            set
            {
                _FileSize = value;
            }
        }
        public int FileType
        {
            get
            {
                return _FileType;
            }
            set
            {
                _FileType = value;
            }
        }
        public DateTime From
        {
            get
            {
                return _From;
            }
            set
            {
                _From = value;
            }
        }
        /// <summary>
        /// -1 means all future instances. Together with PastInstanceCount 0, ToString prints "All
        /// future instances".
        /// </summary>
        public int FutureInstanceCount
        {
            get
            {
                return _FutureInstanceCount;
            }
            set
            {
                _FutureInstanceCount = value;
            }
        }
        public double NumericData
        {
            get
            {
                return _NumericData;
            }
            set
            {
                _NumericData = value;
            }
        }
        public int PastInstanceCount
        {
            get
            {
                return _PastInstanceCount;
            }
            set
            {
                _PastInstanceCount = value;
            }
        }
        public string Text
        {
            get
            {
                return _Text;
            }
            set 
            {
                _Text = value;
            }
        }
        public DateTime To
        {
            get
            {
                return _To;
            }
            set
            {
                _To = value;
            }
        }
        /// <summary>
        /// Setting Type changes which fields ToString and FilterList.Save read. The fields for the
        /// other types are kept but ignored.
        /// </summary>
        public eFilterType Type
        {
            get
            {
                return _Type;
            }
            set 
            {
                _Type = value;
            }
        }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Constructs a filter from the information given in parameter
        /// </summary>
        /// <param name="engineFilter">the filter is created from</param>
        /// <param name="ContractId">of the contract containing the filter</param>
        /// <param name="fieldName"> which the filter is applied</param>
        internal Filter(IRFilter engineFilter, int ContractId, string fieldName)
        {
            // Defaults come first, so every field that the engine copy does not touch for this
            // type keeps its sentinel value.
            SetDefaults();
            _ContractId = ContractId;
            _FieldName = fieldName;

            // SetEngineFilterValues overwrites _FieldId and _Type and only the fields for that
            // type. It dereferences engineFilter, so a null argument throws.
            SetEngineFilterValues(engineFilter);
        }

        /// <summary>
        /// Constructs a filter from the information given in parameter
        /// </summary>
        /// <param name="engineFilter">the filter is created from</param>
        /// <param name="ContractId">of the contract containing the filter</param>
        internal Filter(IRFilter engineFilter, int ContractId)
        {
            // SetDefaults never assigns _FieldName, so a filter built this way has a null
            // FieldName. String.Format prints a null argument as an empty string in ToString.
            SetDefaults();
            _ContractId = ContractId;       

            SetEngineFilterValues(engineFilter);            
        }

        /// <summary>
        /// Constructs a filter from the contractId given in parameter
        /// </summary>
        /// <param name="ContractId"></param>
        public Filter(int ContractId)
        {
            // The filter starts with type Invalid. FilterList.Save writes nothing for it until
            // Type and the matching data are set.
            SetDefaults();
            _ContractId = ContractId;
        }
        
        /// <summary>
        /// Returns a string representation of this filter
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Mail, FileSize and FileType have no case here and fall through to "Invalid Filter",
            // even when they hold valid data.
            switch (_Type)
            {
                case eFilterType.Instance:
                    // Only the exact pair past 0 and future -1 gets the short wording. For
                    // example, past 0 and future 5 still goes to the general sentence.
                    if ((_PastInstanceCount == 0) && (_FutureInstanceCount == -1))
                    {
                        return ("All future instances");
                    }else
                    {
                        string pastInstances;
                        string futureInstances;

                        // -1 prints as a word and any other count as a number. For example, past
                        // -1 and future 3 gives "All past instances and 3 future instances", while
                        // past 2 and future -1 gives "2 past instances and all future instances".
                        if (_PastInstanceCount == -1)
                        {
                            pastInstances = "All";
                        }else
                        {
                            pastInstances = _PastInstanceCount.ToString();
                        }
                        if (_FutureInstanceCount == -1)
                        {
                            futureInstances = "all";
                        }else
                        {
                            futureInstances = _FutureInstanceCount.ToString();
                        }
                        return String.Format("{0} past instances and {1} future instances", pastInstances, futureInstances);                    
                    }

                // This yields, for example, "Subject Contains report". The operator text comes
                // from GetFilterOperatorName.
                case eFilterType.Text:
                    return String.Format("{0} {1} {2}", this._FieldName, GetFilterOperatorName(_ComparisonOperator), _Text);
                    
                case eFilterType.Boolean:
                    // Only exactly 1 counts as true. The default -1 and 0 both print "Is False".
                    if (this._BoolData == 1)
                    {
                        return String.Format("{0} Is True", this._FieldName);
                    }else
                    {
                        return String.Format("{0} Is False", this._FieldName);
                    }

                // NumericData is formatted with the current culture's default double formatting,
                // so 2.5 may print as "2,5" under some cultures.
                case eFilterType.Numeric:
                    return String.Format("{0} {1} {2}", this._FieldName, GetFilterOperatorName(_ComparisonOperator), _NumericData);

                case eFilterType.Custom:
                    GetDictionary(_CustomFilterProperties);
                    // This gives, for example, "value: x in field=[k is type v]", or "(none)" when
                    // there are no custom properties.
                    return String.Format("value: {0} in field={1}", _Text, GetDictionary(_CustomFilterProperties));

                case eFilterType.Invalid:
                default:
                    return "Invalid Filter";
            }
        }

        /// <summary>
        /// Returns a string representation of the dictionary values passed in parameter
        /// </summary>
        /// <param name="properties">dictionary</param>
        /// <returns></returns>
        public String GetDictionary(System.Collections.Generic.Dictionary<string, string> properties)
        {
            // A null or empty dictionary returns "(none)" rather than an empty string.
            if ((properties == null) || (properties.Count == 0))
            {
                return "(none)";
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Entries appear in the dictionary's enumeration order. For example, {a:"x", b:null}
            // gives "[a is type x],[b is type (null)]".
            foreach (string key in properties.Keys)
            {
                // Each entry adds at least "[ is type ]", so a nonzero length means an entry is
                // already written and a comma separator is needed.
                if (sb.Length > 0)
                {
                    sb.Append(',');
                }
                string val = properties[key];
                sb.Append('[');
                sb.Append(key);
                sb.Append(" is type ");
                sb.Append(((val != null) ? val : "(null)"));
                sb.Append(']');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns a string array representation of this filter
        /// </summary>
        /// <returns></returns>
        public string[] GetStringArray()
        {
            // The array has six slots in a fixed order: id, type name, field name, operator name,
            // description, and conjunction. Callers index into it by position.
            string[] stringArray = new string[6];

            stringArray[0] = this._FieldId;
            stringArray[1] = GetFilterTypeName(this._Type);
            stringArray[2] = this._FieldName;
            stringArray[3] = GetFilterOperatorName(this._ComparisonOperator);
            // Slot 4 repeats the full ToString text, so for Text and Numeric filters the operator
            // appears both here and in slot 3.
            stringArray[4] = this.ToString();

            // Only eOR maps to "Or". Both eAND and the default eNONE show as "And".
            if (this._AndOrOperator == Filter.eAndOrOperators.eOR)
            {
                stringArray[5] = "Or";
            }else
            {
                stringArray[5] = "And";
            }

            return stringArray;
        }
        
        /// <summary>
        /// Returns a list of valid filter operators for the specific filter type
        /// </summary>
        /// <param name="filterType">for which to get the the valid filter operators</param>
        /// <returns></returns>
        public static List<FilterOperator> GetOperatorsForType(eFilterType filterType)
        {
            List<FilterOperator> filters = new List<FilterOperator>();
            // Any type other than Text or Numeric, including Boolean, Instance and Custom, gets an
            // empty list, not null.
            switch (filterType)
            {
                case eFilterType.Text:
                    filters.Add(new FilterOperator(eComparisonOperator.eEQ));
                    filters.Add(new FilterOperator(eComparisonOperator.eNE));
                    filters.Add(new FilterOperator(eComparisonOperator.eCT));
                    filters.Add(new FilterOperator(eComparisonOperator.eNC));
                    break;

                case eFilterType.Numeric:
                    filters.Add(new FilterOperator(eComparisonOperator.eEQ));
                    filters.Add(new FilterOperator(eComparisonOperator.eNE));
                    filters.Add(new FilterOperator(eComparisonOperator.eLT));
                    filters.Add(new FilterOperator(eComparisonOperator.eLE));
                    filters.Add(new FilterOperator(eComparisonOperator.eGT));
                    filters.Add(new FilterOperator(eComparisonOperator.eGE));
                    break;
            }

            // A new list is built on every call, so callers may change it freely.
            return filters;
        }

        /// <summary>
        /// Returns a list of all valid filter operators
        /// </summary>
        /// <returns></returns>
        public static List<FilterOperator> GetAllOperators()
        {
            List<FilterOperator> filters = new List<FilterOperator>();

            // eNA is included, so this list has one more entry than the fourteen real comparisons.
            // The ordering groups LE before GT rather than following the enum values.
            filters.Add(new FilterOperator(eComparisonOperator.eNA));
            filters.Add(new FilterOperator(eComparisonOperator.eEQ));
            filters.Add(new FilterOperator(eComparisonOperator.eNE));
            filters.Add(new FilterOperator(eComparisonOperator.eCT));
            filters.Add(new FilterOperator(eComparisonOperator.eNC));
            filters.Add(new FilterOperator(eComparisonOperator.eLT));
            filters.Add(new FilterOperator(eComparisonOperator.eLE));
            filters.Add(new FilterOperator(eComparisonOperator.eGT));
            filters.Add(new FilterOperator(eComparisonOperator.eGE));
            filters.Add(new FilterOperator(eComparisonOperator.eBF));
            filters.Add(new FilterOperator(eComparisonOperator.eAF));
            filters.Add(new FilterOperator(eComparisonOperator.eRG));
            filters.Add(new FilterOperator(eComparisonOperator.eBL));
            filters.Add(new FilterOperator(eComparisonOperator.eVD));
            filters.Add(new FilterOperator(eComparisonOperator.eNV));

            return filters;
        }

        /// <summary>
        /// Returns the list of filter types that can be used
        /// </summary>
        /// <returns>list of the valid filter types</returns>
        public static List<FilterType> GetValidFilterTypes()
        {
            // Mail, FileSize, FileType and Invalid are left out; Save writes back a loaded FileSize
            // or FileType filter, but no Mail filter.
            List<FilterType> filters = new List<FilterType>();

            // These five types are also the ones ToString describes in its own wording.
            filters.Add(new FilterType(eFilterType.Boolean));
            filters.Add(new FilterType(eFilterType.Instance));
            filters.Add(new FilterType(eFilterType.Text));
            filters.Add(new FilterType(eFilterType.Numeric));
            filters.Add(new FilterType(eFilterType.Custom));

            return filters;
        }

        /// <summary>
        /// Returns the associated string with the FilterType
        /// </summary>
        /// <param name="filterType"> to obtain the associated string for</param>
        /// <returns>string associated with the FilterType</returns>
        public static string GetFilterTypeName(eFilterType filterType)
        {
            // The switch uses the enum value, so alias members such as TEXT or NUMBER map to the
            // same names as Text and Numeric.
            switch (filterType)
            {
                case eFilterType.Mail:
                    return "Mail";
                case eFilterType.Instance:
                    return "Instance"; 
                case eFilterType.Text:
                    return "Text"; 
                case eFilterType.Boolean:
                    return "Boolean"; 
                case eFilterType.FileSize:
                    return "FileSize";
                case eFilterType.FileType:
                    return "FileType"; 
                case eFilterType.Numeric:
                    return "Numeric"; 
                case eFilterType.Custom:
                    return "Custom"; 
                // Invalid shares the default branch, so any integer cast to eFilterType that
                // matches no case also returns "Invalid".
                case eFilterType.Invalid:
                default:
                    return "Invalid"; 
            }
        }

        /// <summary>
        /// Returns the associated string with the ComparisonOperator
        /// </summary>
        /// <param name="comparisonOperator"> to obtain the associated string for</param>
        /// <returns>string associated with the ComparisonOperator</returns>
        public static string GetFilterOperatorName(eComparisonOperator comparisonOperator)
        {
            // This is the text used in ToString and in slot 3 of GetStringArray.
            switch (comparisonOperator)
            {
                case eComparisonOperator.eNA:
                    return "N/A";
                case eComparisonOperator.eEQ:
                    return "Equals"; 
                case eComparisonOperator.eNE:
                    return "Not Equals"; 
                case eComparisonOperator.eCT:
                    return "Contains" ; 
                case eComparisonOperator.eNC:
                    return "Does not contain"; 
                case eComparisonOperator.eLT:
                    return "Less than"; 
                case eComparisonOperator.eGT:
                    return "Greater than"; 
                case eComparisonOperator.eLE:
                    return "Less than or equal"; 
                case eComparisonOperator.eGE:
                    return "Greater than or equal"; 
                case eComparisonOperator.eBF:
                    return "Before"; 
                case eComparisonOperator.eAF:
                    return "After"; 
                case eComparisonOperator.eRG:
                    return "In range"; 
                case eComparisonOperator.eBL:
                    return "Is boolean"; 
                case eComparisonOperator.eVD:
                    return "Is empty";
                case eComparisonOperator.eNV:
                    return "Is not empty";
                // Any value outside -1 to 13, for example one cast from an unexpected engine
                // integer, yields "Invalid" here.
                default:
                    return "Invalid";
            }
        }

        #endregion

        #region Non-Public Methods
        /// <summary>
        /// Sets the default values of this filter
        /// </summary>
        private void SetDefaults()
        {
            // The -1 sentinels mark integer fields as unset. 0 is kept for the instance counts,
            // field type, flags and numeric data.
            _AndOrOperator = eAndOrOperators.eNONE;
            _ApplyToRecurAlone = -1;
            _BoolData = -1;
            _ComparisonOperator = eComparisonOperator.eNA;
            _Contains = -1;
            _ContractId = ContractId;
            _CustomFilterName = String.Empty;
            // Each filter gets its own dictionary, so two filters never share custom properties.
            _CustomFilterProperties = new Dictionary<string, string>();
            _FieldId = String.Empty;
            _FieldType = 0;
            _FieldFlags = 0;
            _FileSize = -1;
            _FileType = -1;
            // DateTime.MinValue stands for an unset date. No other code here reads or assigns From
            // or To.
            _From = DateTime.MinValue;
            _FutureInstanceCount = 0;
            _PastInstanceCount = 0;
            _Text = String.Empty;
            _To = DateTime.MinValue;
            // A filter stays Invalid until a caller sets Type or an engine filter supplies one.
            _Type = eFilterType.Invalid;
            _NumericData = 0;
        }

        /// <summary>
        /// Gets the internal values of the engine filter passed in parameter
        /// </summary>
        /// <param name="engineFilter"> from which the values will be set</param>
        private void SetEngineFilterValues(IRFilter engineFilter)
        {
            // The field id and type are copied for every engine filter, including Mail and unknown
            // types.
            _FieldId = engineFilter.FieldId;
            // The engine's integer is cast directly. An unknown number stays as that raw enum
            // value and is reported as "Invalid" by GetFilterTypeName and ToString.
            _Type = (eFilterType)engineFilter.Type;

            // Each case reads only the engine properties that belong to its type. Any field not
            // read keeps the value from SetDefaults.
            switch ((eFilterType)engineFilter.Type)
            {
                // Instance filters carry no operator or conjunction, so AndOrOperator stays eNONE
                // for them.
                case eFilterType.Instance:
                    //get {IRInstanceFilter.FutureInstancesCount} Property
                    //Returns -1 to specify "All future instances" in the query range
                    this._FutureInstanceCount = engineFilter.FutureInstancesCount;
                    //get {IRInstanceFilter.PastInstancesCount} Property
                    //Returns -1 to specify "All past instances" in the query range.
                    this._PastInstanceCount = engineFilter.PastInstancesCount;
                    break;
                case eFilterType.Text:
                    //get {IRTextFilter.AndOrOperator} Property
                    //Returns one of the RFILTER_AND_OR_OPERATOR enumeration elements. 
                    this._AndOrOperator = (eAndOrOperators)engineFilter.AndOrOperator;
                    //IRTextFilter.ComparisonOperator
                    //Returns one of the RFILTER_COMPARISON_OPERATOR enumeration elements. 
                    this._ComparisonOperator = (Filter.eComparisonOperator)engineFilter.ComparisonOperator;
                    //get {IRTextFilter.Contains} Property
                    this._Contains = engineFilter.Contains;
                    //get {IRTextFilter.Text} Property
                    this._Text = engineFilter.Text;
                    break;
                // Boolean filters load no comparison operator, so ComparisonOperator stays eNA.
                case eFilterType.Boolean:
                    //get {IRBooleanFilter.BoolData} Property
                    this._BoolData = engineFilter.BoolData;
                    //get {IRBooleanFilter.AndOrOperator} Property
                    //Returns one of the RFILTER_AND_OR_OPERATOR enumeration elements. 
                    this._AndOrOperator = (eAndOrOperators)engineFilter.AndOrOperator;
                    break;
                // FileSize and FileType copy one value each. ToString does not describe them, but
                // FilterList.Save writes them back.
                case eFilterType.FileSize:                    
                    this._FileSize = engineFilter.FileSize;
                    break;
                case eFilterType.FileType:                    
                    this._FileType = engineFilter.FileType;
                    break;
                case eFilterType.Numeric:
                    //get {IRNumericFilter.AndOrOperator} Property
                    //Returns one of the RFILTER_AND_OR_OPERATOR enumeration elements.
                    this._AndOrOperator = (eAndOrOperators)engineFilter.AndOrOperator;
                    //get {IRTextFilter.ComparisonOperator} Property
                    //Returns one of the RFILTER_COMPARISON_OPERATOR enumeration elements. 
                    this._ComparisonOperator = (eComparisonOperator)engineFilter.ComparisonOperator;
                    //get {IRNumericFilter.NumericData} Property
                    this._NumericData = engineFilter.NumericData;
                    break;
                case eFilterType.Custom:
                    //get {IRCustomFilter.AndOrOperator} Property
                    //Returns one of the RFILTER_AND_OR_OPERATOR enumeration elements.
                    this._AndOrOperator = (eAndOrOperators)engineFilter.AndOrOperator;
                    //get {IRCustomFilter.CustomFilterName} Property
                    this._CustomFilterName = engineFilter.CustomFilterName;
                    //get {IRTextFilter.ComparisonOperator} Property
                    //Returns one of the RFILTER_COMPARISON_OPERATOR enumeration elements. 
                    this._ComparisonOperator = (eComparisonOperator)engineFilter.ComparisonOperator;
                    //get {IRTextFilter.Text} Property
                    this._Text = engineFilter.Text;
                    
                    //Get the Custom Filter Property Dictionary
                    this._CustomFilterProperties.Clear();
                    // The engine returns all property names in one string joined by "|", and it is
                    // split back apart below.
                    string names = engineFilter.GetCustomFilterPropertyNames("|");
                    // A null or empty name string leaves the dictionary empty, which GetDictionary
                    // shows as "(none)".
                    if ((names != null) && (names.Length > 0))
                    {
						// String.Split keeps empty segments, so two adjacent separators produce an
						// empty name that is looked up and added like any other.
						foreach (string name in names.Split('|'))
						{
                            string val = engineFilter.GetCustomFilterPropertyValue(name);
                            // Dictionary.Add throws ArgumentException if the engine lists the same
                            // name twice. The exception propagates out of the constructor.
                            this._CustomFilterProperties.Add(name, val);						    
						}
                    }                    
                    break;
                // These types load nothing beyond the id and type, so all their other fields keep
                // their defaults.
                case eFilterType.Invalid:
                case eFilterType.Mail:
                default:
                    //do nothing for these situations (there is not enough information to go on.)
                    break;
            }
        }
        #endregion

	}
}
