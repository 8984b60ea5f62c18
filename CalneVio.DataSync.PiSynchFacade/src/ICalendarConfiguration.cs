namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// None means no calendar filter; the rest name the filter window.
    /// </summary>
    public enum CalendarFilterType
    {
        None,
        Days30,
        Months6,
        Years1,
    }

    //Allow CalendarFilterType to not require this DesktopConfiguration assembly that only the eventual
    //client can construct, so as to not break any model concepts (Desktop lib layers shouldn't know these enums exist)
    public interface ICalendarConfiguration
    {
        CalendarFilterType CalendarFilterType { get; set; }
    }
}
