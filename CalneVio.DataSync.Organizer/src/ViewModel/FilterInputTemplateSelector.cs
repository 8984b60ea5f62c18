/*
 * Chooses the input template for the value cell of a filter row from a filtering method value.
 * Boolean, text, numeric, date and time methods each map to an input template. Anything else,
 * including items that are not a FilteringMethod, gets the read-only template.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class FilterInputTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FilterReadOnlyValue {get;set;}
        public DataTemplate FilterTextInput {get;set;}
        public DataTemplate FilterNumericInput {get;set;}
        public DataTemplate FilterBoolInput {get;set;}
        public DataTemplate FilterDateInput {get;set;}
        public DataTemplate FilterTimeInput {get;set;}
        public DataTemplate FilterEnumInput {get;set;}

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not a FilteringMethod, null included, are treated as NONE. No case
            // matches NONE, so they fall through to FilterReadOnlyValue.
            var isFilteringMethod = item is FilterInfo.FilteringMethod;
            var filteringMethod = isFilteringMethod 
                ? (FilterInfo.FilteringMethod) item 
                : (FilterInfo.FilteringMethod) PiFilteringMethod.NONE;

            switch (filteringMethod)
            {
                case FilterInfo.FilteringMethod.BOOLEAN_EXACT:
                    return FilterBoolInput;
                case FilterInfo.FilteringMethod.TEXT:
                    return FilterTextInput;
                case FilterInfo.FilteringMethod.NumericSelect:
                    return FilterNumericInput;
                case FilterInfo.FilteringMethod.DATE_EXACT:
                    return FilterDateInput;
                case FilterInfo.FilteringMethod.TIME_EXACT:
                    return FilterTimeInput;
                // Date-and-time filters reuse the date template, just as BOOLEAN reuses the
                // boolean template below.
                case FilterInfo.FilteringMethod.DATETIME_EXACT:
                    return FilterDateInput;
                case FilterInfo.FilteringMethod.BOOLEAN:
                    return FilterBoolInput;
            }

            return FilterReadOnlyValue;
        }
    }
}
