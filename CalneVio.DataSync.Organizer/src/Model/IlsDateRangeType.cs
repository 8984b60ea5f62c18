namespace CalneVio.DataSync.Organizer.Model
{
    /// <summary>
    /// The range of dates taken into account.
    /// </summary>
    internal enum IlsDateRangeType
    {
        /// <summary>
        /// The numbering has gaps; values 2 to 4 are not defined, so keep the explicit numbers.
        /// </summary>
        AllDates = 0,
        CustomDates = 1,
        DaysBeforeAfterToday = 5,
        FutureOnlyDates = 6,
    }
}
