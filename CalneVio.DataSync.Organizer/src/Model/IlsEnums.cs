using System;

namespace CalneVio.DataSync.Organizer.Model
{
    /// <summary>
    /// Tells which organizer sections are involved: Calendar, Contacts, Memos and Tasks.
    /// </summary>
    [Flags]
    public enum IntellisyncSections
    {
        /// <summary>
        /// Each section is one bit, so sets combine with bitwise OR; None (zero) means no section
        /// and matches no flag test.
        /// </summary>
        None = 0,
        Calendar = 1,
        Contacts = 2,
        Memos = 4,
        Tasks = 8,
    }

    /// <summary>
    /// Explicit values fix each application's number, so reordering members keeps stored values.
    /// </summary>
    internal enum IlsOrganizerType
    {
        Unspecified = 0,
        MicrosoftOutlook = 1,
        OutlookExpress = 2,
        LotusNotes = 3,
        Yahoo = 4,
        GroupWise = 5,
        Ascii = 6,
        Unknown = Unspecified,
    }
}
