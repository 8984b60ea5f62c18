// Stand-in for Google's data API client library (Google.GData.Calendar): the calendar service,
// queries, feeds and entries the Google translator (iAnywhere.SyncApi.Translators) uses.
using System;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Calendar
{
    public class EventEntry : AtomEntry
    {
        public class EventStatus { public string Value { get; set; } }

        public EventEntry()
        {
            Times = new ExtensionCollection<When>();
            Locations = new ExtensionCollection<Where>();
            Reminders = new ExtensionCollection<Reminder>();
        }

        public ExtensionCollection<When> Times { get; private set; }
        public ExtensionCollection<Where> Locations { get; private set; }
        public ExtensionCollection<Reminder> Reminders { get; private set; }
        public Recurrence Recurrence { get; set; }
        public EventStatus Status { get; set; }
        public OriginalEvent OriginalEvent { get; set; }

        /// <summary>The event id is the last segment of the entry id.</summary>
        public string EventId
        {
            get { return Id == null ? null : Id.AbsoluteUri.Substring(Id.AbsoluteUri.LastIndexOf('/') + 1); }
        }
    }

    public class CalendarEntry : AtomEntry
    {
        public string TimeZone { get; set; }
    }

    public class EventFeed : AtomFeed { }
    public class CalendarFeed : AtomFeed { }

    public class CalendarQuery : FeedQuery { }

    public class EventQuery : FeedQuery
    {
        public bool SingleEvents { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class CalendarService : Service
    {
        public CalendarService(string applicationName) : base(applicationName) { }

        public EventFeed Query(EventQuery query) { return (EventFeed)base.Query(query); }

        public CalendarFeed Query(CalendarQuery query) { return (CalendarFeed)base.Query(query); }

        protected override AtomFeed CreateFeed(FeedQuery query)
        {
            return query is CalendarQuery ? (AtomFeed)new CalendarFeed() : new EventFeed();
        }

        /// <summary>An event query with a time window gives the events that overlap it.</summary>
        protected override bool Matches(FeedQuery query, AtomEntry entry)
        {
            // The window test reads only the first When of an entry and ignores SingleEvents,
            // whereas Google's calendar service, with singleevents set, returns each occurrence of
            // a recurring event as its own entry within the window.
            EventQuery q = query as EventQuery;
            EventEntry e = entry as EventEntry;
            if (q == null || e == null || q.StartTime == DateTime.MinValue || e.Times.Count == 0)
                return true;
            return e.Times[0].StartTime <= q.EndTime && e.Times[0].EndTime >= q.StartTime;
        }
    }
}
