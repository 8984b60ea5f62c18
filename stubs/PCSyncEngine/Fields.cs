// Stand-in for the native PC sync engine's contract set-up, which a sync follows: the translators it
// has loaded, the fields of each application (the same fields in every translator: text fields, the
// calendar's date-time start and the tasks' yes/no completed), and per contract and pair of translators
// its filters (acting on the records of its FilterOnAppId application: a record they exclude is not sent)
// and its field mapping (which field of app 1 is linked to which field of app 2; by default the fields of
// the same id; a sync carries only the linked fields). Filters are text filters and the organizer's custom
// date-time and boolean filters (those on Start and Completed, its "future events only" and "pending tasks
// only" options among them), whose name and properties are kept as set and read back.
// A record holds its field values in field order, separated by "|" (a plain text is the first field's value;
// a date-time as "yyyy-MM-dd HH:mm", a yes/no as 1 or 0).
namespace PCSyncEngine
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using NorriRix;

    public partial class SyncEngineObject
    {
        // Per contract and pair of translators: its filters and its field mapping.
        private readonly Dictionary<Tuple<int, int, int>, FiltersObject> _filters = new Dictionary<Tuple<int, int, int>, FiltersObject>();
        private readonly Dictionary<Tuple<int, int, int>, ContractMapping> _mappings = new Dictionary<Tuple<int, int, int>, ContractMapping>();

        /// <summary>Every translator the engine lists is loaded; 0 (success) for those, E_FAIL for an unknown id.</summary>
        public int IsTranslatorDllInitialized(int nTranslatorId)
        {
            return _engine.Translator(nTranslatorId) != null ? 0 : unchecked((int)0x80004005);
        }

        public Fields get_AppFields(int AppId, int ContractId)
        {
            return (Fields)ComObject.Wrap(new FieldsObject(FieldsOf(AppId)));
        }

        /// <summary>The contract's filters (one set per contract, whichever application they act on).</summary>
        public Filters2 get_AppFilters2(int AppId, int ContractId)
        {
            Tuple<int, int, int> pair = ContractOf(ContractId).Pair;
            FiltersObject filters;
            if (!_filters.TryGetValue(pair, out filters)) _filters[pair] = filters = new FiltersObject();
            return (Filters2)ComObject.Wrap(filters);
        }

        /// <summary>The contract's mapping as it is being edited, app 1 the source (app 2 in reverse order).</summary>
        public FieldMapping GetFieldMapping(int nContractId, int bUseReverseOrder, int nMaxRecordCount)
        {
            return (FieldMapping)ComObject.Wrap(new FieldMappingObject(Mapping(ContractOf(nContractId)), bUseReverseOrder != 0));
        }

        /// <summary>Saves the contract's settings: its edited field mapping becomes the one the sync follows.</summary>
        public void SaveSettingsEx(int ContractId, int nCounter)
        {
            ContractMapping mapping = Mapping(ContractOf(ContractId));
            mapping.Saved = new HashSet<Tuple<string, string>>(mapping.Edited);
        }

        /// <summary>
        /// Whether a sync sends the application's record: the contract's filters decide for its FilterOnAppId
        /// application. Each "and" filter must match, and of the "or" filters (if any) one must match.
        /// </summary>
        internal bool Sent(ContractObject contract, int appId, string record)
        {
            FiltersObject filters;
            if (appId != contract.FilterOnAppId || !_filters.TryGetValue(contract.Pair, out filters))
                return true;
            FieldObject[] fields = FieldsOf(appId);
            string[] values = record.Split('|');
            bool all = true, any = false, ors = false;
            foreach (FilterObject filter in filters.List)
            {
                bool match = filter.Matches(Value(values, Array.FindIndex(fields, f => f.Id == filter.FieldId)));
                if (filter.AndOrOperator == 1)
                {
                    ors = true;
                    any |= match;
                }
                else all &= match;
            }
            return all && (!ors || any);
        }

        /// <summary>
        /// The record written into app 2 (or app 1) from the other side's: each field linked in the saved
        /// mapping takes the value of the field it is linked to, the others keep the receiving record's (none for a new one).
        /// </summary>
        internal string Carried(ContractObject contract, bool intoApp2, string record, string onto)
        {
            ContractMapping mapping = Mapping(contract);
            FieldObject[] from = intoApp2 ? mapping.Fields1 : mapping.Fields2, into = intoApp2 ? mapping.Fields2 : mapping.Fields1;
            string[] values = record.Split('|'), kept = (onto ?? "").Split('|'), carried = new string[into.Length];
            for (int i = 0; i < into.Length; i++)
            {
                carried[i] = Value(kept, i);
                for (int j = 0; j < from.Length; j++)
                    if (mapping.Saved.Contains(intoApp2 ? Tuple.Create(from[j].Id, into[i].Id) : Tuple.Create(into[i].Id, from[j].Id)))
                        carried[i] = Value(values, j);
            }
            return string.Join("|", carried).TrimEnd('|');
        }

        private static string Value(string[] values, int index)
        {
            return index >= 0 && index < values.Length ? values[index] : "";
        }

        private FieldObject[] FieldsOf(int appId)
        {
            int type;
            if (_engine.TranslatorOfApp(appId, out type) == null)
                throw new COMException("No application " + appId, unchecked((int)0x80070057));
            return FieldObject.Of(type);
        }

        private ContractMapping Mapping(ContractObject contract)
        {
            ContractMapping mapping;
            if (!_mappings.TryGetValue(contract.Pair, out mapping))
                _mappings[contract.Pair] = mapping = new ContractMapping(FieldsOf(contract.App1Id), FieldsOf(contract.App2Id));
            return mapping;
        }

        private ContractObject ContractOf(int contractId)
        {
            foreach (ProfileObject profile in _engine.User.ProfileList.List)
            {
                ContractObject contract = profile.ContractList.List.Find(c => c.Id == contractId);
                if (contract != null) return contract;
            }
            throw new COMException("No contract " + contractId, unchecked((int)0x80070057));
        }
    }

    /// <summary>A field of an application: text (type 4), yes/no (3) or date-time (7), filterable, its flags holding its id in the low bits.</summary>
    public class FieldObject
    {
        private const int Text = 4, Boolean = 3, DateTime = 7, Filterable = 0x40000000;
        private static readonly Dictionary<int, FieldObject[]> ByAppType = new Dictionary<int, FieldObject[]>
        {
            { 1, new[] { new FieldObject(304, "Name", 0), new FieldObject(319, "Phone", 1), new FieldObject(21, "Note", 2) } },
            { 2, new[] { new FieldObject(20, "Subject", 0), new FieldObject(101, "Location", 1), new FieldObject(21, "Note", 2), new FieldObject(8, "Start", 3, DateTime) } },
            { 3, new[] { new FieldObject(20, "Subject", 0), new FieldObject(21, "Note", 1), new FieldObject(205, "Completed", 2, Boolean) } },
        };

        private FieldObject(int id, string name, int order, int type = Text)
        {
            Id = id.ToString();
            Name = name;
            Type = type;
            Flags = Filterable | id;
            DisplayOrder = order;
        }

        /// <summary>The fields of an application type (contacts 1, calendar 2, tasks 3).</summary>
        internal static FieldObject[] Of(int appType) { return ByAppType[appType]; }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public int Type { get; private set; }
        public int Flags { get; private set; }
        public int DisplayOrder { get; private set; }
    }

    public class FieldsObject
    {
        private readonly FieldObject[] _fields;
        internal FieldsObject(FieldObject[] fields) { _fields = fields; }
        public int Count { get { return _fields.Length; } }
        public Field get_Item(int Index) { return (Field)ComObject.Wrap(_fields[Index]); }
        public Field get_FieldAt(int Index) { return get_Item(Index); }

        public Field get_Field(string FieldId)
        {
            FieldObject field = Array.Find(_fields, f => f.Id == FieldId);
            if (field == null) throw new COMException("No field " + FieldId, unchecked((int)0x80070057));
            return (Field)ComObject.Wrap(field);
        }
    }

    /// <summary>A contract's filters, in order.</summary>
    public class FiltersObject
    {
        internal readonly List<FilterObject> List = new List<FilterObject>();
        public int Count { get { return List.Count; } }
        public Filter get_Item(int Index) { return (Filter)ComObject.Wrap(List[Index]); }
        public void RemoveAll() { List.Clear(); }

        /// <summary>Comparison: 0 equals, 1 not equals, 2 contains, 3 does not contain; Operator: 0 and, 1 or.</summary>
        public Filter AddTextEx(string FieldId, string Text, short Comparison, short Operator)
        {
            if (Comparison < 0 || Comparison > 3)
                throw new COMException("No text comparison " + Comparison, unchecked((int)0x80070057));
            FilterObject filter = new FilterObject { FieldId = FieldId, Text = Text, ComparisonOperator = Comparison, AndOrOperator = Operator };
            List.Add(filter);
            return (Filter)ComObject.Wrap(filter);
        }

        /// <summary>A custom filter (type 7) named by its creator; its properties are set on the filter returned.</summary>
        public Filter AddCustom(string FieldId, string filterName, string filterText, int FldType, int FldFlags, short Operator, int CompOperator)
        {
            FilterObject filter = new FilterObject { Type = 7, FieldId = FieldId, CustomFilterName = filterName, Text = filterText, ComparisonOperator = CompOperator, AndOrOperator = Operator };
            List.Add(filter);
            return (Filter)ComObject.Wrap(filter);
        }
    }

    /// <summary>
    /// A filter on a field: a text filter (type 2), or a custom filter (type 7) with its named properties.
    /// The organizer's custom filters compare a date-time field with the "DateTimeFrom" property (today's
    /// date at each sync where "FromCurrent" is 1), and a yes/no field with "BoolValue" (1 yes, else no).
    /// </summary>
    public class FilterObject
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        public int Type { get; set; } = 2;
        public string FieldId { get; set; }
        public string Text { get; set; }
        public string CustomFilterName { get; set; }
        public int ComparisonOperator { get; set; }
        public int AndOrOperator { get; set; }
        public int Contains { get { return ComparisonOperator == 2 ? 1 : 0; } }
        public string GetCustomFilterPropertyNames(string separator) { return string.Join(separator, _properties.Keys); }
        public string GetCustomFilterPropertyValue(string Name) { return _properties[Name]; }
        public void SetCustomFilterPropertyValue(string Name, string newval) { _properties[Name] = newval; }

        /// <summary>
        /// Text comparison: 0 equals, 1 not equals, 2 contains, 3 does not contain; the organizer's boolean filter
        /// matches an equal value, its date-time filter one on or after (9, after) or before (8) the date, and an
        /// empty value (no date: nothing to hold back); a value that is no date-time matches no date filter.
        /// A custom filter of another name excludes nothing.
        /// </summary>
        internal bool Matches(string value)
        {
            string property;
            if (CustomFilterName == "TORRORA Boolean Filter")
                return (value == "1") == (_properties.TryGetValue("BoolValue", out property) && property == "1");
            if (CustomFilterName == "TORRORA Date Time Filter")
            {
                DateTime date, from;
                if (value.Length == 0)
                    return true;
                if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    return false;
                if (_properties.TryGetValue("FromCurrent", out property) && property == "1")
                    from = DateTime.Today;
                else if (!_properties.TryGetValue("DateTimeFrom", out property) || !DateTime.TryParse(property, new CultureInfo("en-US", false), DateTimeStyles.None, out from))
                    return false;
                return ComparisonOperator == 8 ? date < from : date >= from;
            }
            if (Type != 2)
                return true;
            bool contains = value.IndexOf(Text, StringComparison.OrdinalIgnoreCase) >= 0, equal = string.Equals(value, Text, StringComparison.OrdinalIgnoreCase);
            return ComparisonOperator == 0 ? equal : ComparisonOperator == 1 ? !equal : ComparisonOperator == 2 ? contains : !contains;
        }
    }

    /// <summary>A contract's field links (app 1 field id, app 2 field id): those saved, which a sync follows, and those being edited.</summary>
    public class ContractMapping
    {
        internal readonly FieldObject[] Fields1, Fields2;
        internal HashSet<Tuple<string, string>> Saved, Edited;

        internal ContractMapping(FieldObject[] fields1, FieldObject[] fields2)
        {
            Fields1 = fields1;
            Fields2 = fields2;
            Saved = Default();
            Edited = Default();
        }

        internal HashSet<Tuple<string, string>> Default()
        {
            HashSet<Tuple<string, string>> links = new HashSet<Tuple<string, string>>();
            foreach (FieldObject field in Fields1)
                if (Array.Exists(Fields2, f => f.Id == field.Id)) links.Add(Tuple.Create(field.Id, field.Id));
            return links;
        }
    }

    /// <summary>The field mapping of a contract handed to the client: its edits go to the contract's edited links.</summary>
    public class FieldMappingObject
    {
        private readonly ContractMapping _mapping;
        private readonly FieldObject[] _src, _dst;
        private readonly bool _reverse;

        internal FieldMappingObject(ContractMapping mapping, bool reverse)
        {
            _mapping = mapping;
            _reverse = reverse;
            _src = reverse ? mapping.Fields2 : mapping.Fields1;
            _dst = reverse ? mapping.Fields1 : mapping.Fields2;
        }

        public Fields GetSrcFields() { return (Fields)ComObject.Wrap(new FieldsObject(_src)); }
        public Fields GetDstFields() { return (Fields)ComObject.Wrap(new FieldsObject(_dst)); }
        public int FieldsAreLinked(string bsSrcFieldId, string bsDstFieldId) { return _mapping.Edited.Contains(Link(bsSrcFieldId, bsDstFieldId)) ? 1 : 0; }
        public int GetDstLinkCount(string bsDstFieldId) { return Array.FindAll(_src, f => FieldsAreLinked(f.Id, bsDstFieldId) != 0).Length; }

        /// <summary>Fields of the same type may be linked.</summary>
        public int LinkIsValid(string bsSrcFieldId, string bsDstFieldId)
        {
            FieldObject src = Array.Find(_src, f => f.Id == bsSrcFieldId), dst = Array.Find(_dst, f => f.Id == bsDstFieldId);
            return src != null && dst != null && src.Type == dst.Type ? 1 : 0;
        }

        public void CreateLink(string bsSrcFieldId, string bsDstFieldId)
        {
            if (LinkIsValid(bsSrcFieldId, bsDstFieldId) == 0)
                throw new COMException("The fields " + bsSrcFieldId + " and " + bsDstFieldId + " cannot be linked", unchecked((int)0x80070057));
            _mapping.Edited.Add(Link(bsSrcFieldId, bsDstFieldId));
        }

        public void RemoveLink(string bsSrcFieldId, string bsDstFieldId) { _mapping.Edited.Remove(Link(bsSrcFieldId, bsDstFieldId)); }
        public void LoadDefaultMapping() { _mapping.Edited = _mapping.Default(); }
        public void RestoreCurrentMapping() { _mapping.Edited = new HashSet<Tuple<string, string>>(_mapping.Saved); }

        private Tuple<string, string> Link(string src, string dst) { return _reverse ? Tuple.Create(dst, src) : Tuple.Create(src, dst); }
    }
}
