using System;
using System.Collections.Generic;
using System.Linq;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    class SummaryDetailDialogViewModel
    {
        private List<FieldDetails> _fields;
        private Boolean? _unmodifiedValuesAvailable;
        private String _errorDescription;
        private String _solutionDescription;
        private Boolean _errorDescriptionVisible;

        public List<FieldDetails> FieldData
        {
            get { return _fields; }
        }

        /// <summary>
        /// Check if there are any fields which has their Modified property set to true.
        /// </summary>
        public bool UnmodifiedValuesAvailable
        {
            get
            {
                // Do a check to see if any of the fields have the Modified property 
                // set to true and cache results for future invocations.
                if (_unmodifiedValuesAvailable == null)
                {
                    // Runs once and is cached, so later changes to FieldData are not reflected.
                    // The result is true when at least one field is Modified, despite the property
                    // name.
                    _unmodifiedValuesAvailable = FieldData.Any(x => x.Modified);
                }
                // Throws NullReferenceException when FieldData is null, which the constructors
                // never leave it as.
                return _unmodifiedValuesAvailable.Value;
            }
        }

        public String ErrorDescription
        {
            get { return _errorDescription; }
        }

        public String SolutionDescription
        {
            get { return _solutionDescription; }
        }

        public Boolean ErrorDescriptionVisible
        {
            get { return _errorDescriptionVisible; }
        }

        /// <summary>
        /// We take in the list of RecordField objects and transform it into a presentation
        /// friendly data container that will be stored in _fields. The data container will
        /// by definition not include any hidden fields or any object type information.
        /// We also populate the available to attributes based on the input parameters.
        /// </summary>
        /// <param name="fields">List of fields that were modified by the service.</param>
        /// <param name="solutionDescription">String that describes potential solutions to the error.</param>
        /// <param name="errorDescription">String that describes the error.</param>
        public SummaryDetailDialogViewModel(List<SyncStatusRecord.RecordField> fields, 
            String solutionDescription, String errorDescription)
        {
            //first we need to preprocess the data as the UI is not allowed to have any knowledge
            //about internal objects.
            _fields = new List<FieldDetails>();
            // A null fields list throws here before any state is set.
            foreach (var field in fields)
            {
                // Hidden fields are dropped before they reach the UI, so FieldData can hold fewer
                // entries than the input list.
                if (!field.IsHidden)
                {
                    _fields.Add(new FieldDetails(field.Name, field.Value, field.UnmodifiedValue, field.Modified));
                }
            }
            
            //SORT: data structure to hold the fields is a list so it is easy to sort.
            _fields.Sort();

            //Set any available data.
            _errorDescription = errorDescription;
            _solutionDescription = solutionDescription;
            // The error area shows only when the description has some non-whitespace text; the
            // solution text does not affect visibility.
            _errorDescriptionVisible = !String.IsNullOrWhiteSpace(_errorDescription);
        }

        /// <summary>
        /// Plain name/value pairs carry no original values, so every field gets an empty
        /// UnmodifiedValue and is marked unmodified.
        /// </summary>
        public SummaryDetailDialogViewModel(Dictionary<String, String> fields, 
            String solutionDescription, String errorDescription)
        {
            //first we need to preprocess the data as the UI is not allowed to have any knowledge
            //about internal objects.
            _fields = new List<FieldDetails>();
            foreach (KeyValuePair<String, String> entry in fields)
            {
                // Values are stored unsorted in a dictionary, so sorting below is what gives the
                // UI its order.
                _fields.Add(new FieldDetails(entry.Key, entry.Value, String.Empty, false));
            }
            
            //SORT: data structure to hold the fields is a list so it is easy to sort.
            _fields.Sort();

            //Set any available data.
            _errorDescription = errorDescription;
            _solutionDescription = solutionDescription;
            _errorDescriptionVisible = !String.IsNullOrWhiteSpace(_errorDescription);
        }
    }

    /// <summary>
    /// This class is for data storage and UI presentation purposes ONLY.
    /// DO NOT add/modify any state/behavior in this class other than what is
    /// necessary for those two purposes.
    /// reference:
    /// http://msdn.microsoft.com/en-us/library/system.windows.forms.datagrid_members.aspx
    /// http://msdn.microsoft.com/library/2depxwe2.aspx
    /// </summary>
    public class FieldDetails : IComparable
    {
        public String Name
        {
            get; private set;
        }
        public String Value
        {
            get; private set;
        }
        public String UnmodifiedValue
        {
            get; private set;
        }
        public Boolean Modified
        {
            get; private set;
        }

        /// <param name="unmodifiedValue">When parameter value is null then the local empty string is used. In all cases
        /// the instance will have it's empty properties <see cref="String.Empty"/>.</param>
        public FieldDetails(String name, string value, string unmodifiedValue, Boolean modified)
        {
            // Trimming applies to all three strings, so " Name " and "Name" display and sort the
            // same; null and empty both become String.Empty.
            Name = String.IsNullOrEmpty(name) ? String.Empty : name.Trim();
            Value = String.IsNullOrEmpty(value) ? String.Empty : value.Trim();
            // I think.. that there should never be null values getting here, but just in case... protect against that.
            UnmodifiedValue = String.IsNullOrEmpty(unmodifiedValue) ? String.Empty : unmodifiedValue.Trim();
            Modified = modified;
        }

        /// <summary>
        /// Ordering is by Name only, using culture-sensitive comparison, so List.Sort puts fields
        /// in alphabetical name order and ties keep no guaranteed order.
        /// </summary>
        public int CompareTo(object obj)
        {
            FieldDetails pair = obj as FieldDetails;
            if (pair == null)
            {
                // A non-FieldDetails argument is compared as an empty name, so any non-empty name
                // sorts after it.
                return String.Compare(Name, String.Empty);
            }

            return String.Compare(Name, pair.Name);
        }
    }
}
