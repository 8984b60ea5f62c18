namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// The organizer's names for the filtering methods, by the values of FilterInfo.FilteringMethod
    /// (the two are cast to each other): NONE is no method yet, NONE_OWNER a custom filter another
    /// application evaluates; neither can be edited as a filter row.
    /// </summary>
    public enum PiFilteringMethod
    {
        NONE = FilterInfo.FilteringMethod.Unknown,
        NONE_OWNER = FilterInfo.FilteringMethod.ByCustomValue,
        TEXT = FilterInfo.FilteringMethod.ByText,
        BOOLEAN = FilterInfo.FilteringMethod.ByBoolean,
        NumericSelect = FilterInfo.FilteringMethod.ByNumericValue,
        DATE_EXACT = FilterInfo.FilteringMethod.ByDate,
        TIME_EXACT = FilterInfo.FilteringMethod.ByTime,
        DATETIME_EXACT = FilterInfo.FilteringMethod.ByDateTime,
        BOOLEAN_EXACT = FilterInfo.FilteringMethod.ByExtendedBoolean,
    }
}
