using System;
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Contracts
{
    /// <summary>
    /// Wrapper around the eComparisonOperator enum to provide a type with a nicer toString() 
    /// to be displayed in the ComboBox control for Filter Comparison Operator in the SF UI.
    /// </summary>
    public class FilterOperator
    {
        /// <summary>
        /// <see cref="Filter.eComparisonOperator">eComparisonOperator</see> enum value.
        /// </summary>
        private Filter.eComparisonOperator _Operator;
        /// <summary>
        /// Gets the Comparison Operator value.
        /// </summary>
        public Filter.eComparisonOperator Operator
        {
            get { return _Operator; }
        }
        
        /// <summary>
        /// Gets the description of the <see cref="Filter.eComparisonOperator">eComparisonOperator</see> type.
        /// This description is suitable for display in the UI as is.
        /// </summary>
        public string Description
        {
            // Looked up on each access, so the text always matches the current operator.
            get { return Filter.GetFilterOperatorName(_Operator); }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterOperator">FilterOperator</see> class.
        /// </summary>
        /// <param name="filterOperator">The filter comparison operator to be initialized.</param>
        public FilterOperator(Filter.eComparisonOperator filterOperator)
        {
            _Operator = filterOperator;
        }
        
        /// <summary>
        /// Returns a string that represents the current <see cref="FilterOperator">FilterOperator</see> type.
        /// This is the description of the <see cref="Filter.eComparisonOperator">eComparisonOperator</see> enum. 
        /// </summary>
        /// <returns>
        /// Descriptive string of the <see cref="Filter.eComparisonOperator">eComparisonOperator</see> enum.
        /// </returns>
        public override string ToString()
        {
            // Returning Description makes a ComboBox bound to these objects show the readable
            // operator name instead of the type name.
            return Description;
        }
    }

    /// <summary>
    /// Wrapper around the <see cref="Filter.eFilterType"/> enum to provide a type with a nicer toString()
    /// to be displayed in the ComboBox control for Filter Type in the SF UI.
    /// </summary>
    public class FilterType
    {
        /// <summary>
        /// <see cref="Filter.eFilterType">eFilterType</see> enum value.
        /// </summary>
        private Filter.eFilterType _Type;
        /// <summary>
        /// Gets or sets the filter type.
        /// </summary>
        public Filter.eFilterType Type
        {
            get { return _Type; }
            // Unlike FilterOperator, the value can be changed after construction, and the
            // displayed description follows the change.
            set { _Type = value; }
        }

        /// <summary>
        /// Gets the description of the <see cref="Filter.eFilterType">eFilterType</see> type.
        /// This description is suitable for display in the UI as is.
        /// </summary>
        public string Descripton
        {
            get
            {
                return Filter.GetFilterTypeName(_Type);
            }
        }
       
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterType">FilterType</see> class.
        /// </summary>
        /// <param name="filterType">Filter Type to be initialized.</param>
        public FilterType(Filter.eFilterType filterType)
        {
            _Type = filterType;
        }
        
        /// <summary>
        /// Returns a string that represents the current <see cref="FilterType">FilterType</see> type.
        /// This is the description of the <see cref="Filter.eFilterType">eFilterType</see> enum.
        /// </summary>
        /// <returns>
        /// Descriptive string of the <see cref="Filter.eFilterType">eFilterType</see> enum.
        /// </returns>
        public override string ToString()
        {
            // Returns the display name through the Descripton property, spelled as it stands.
            return Descripton;
        }
    }
}
