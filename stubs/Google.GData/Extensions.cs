// Stand-in for Google's data API client library (Google.GData.Extensions): the element kinds of
// contacts and events the Google translator (iAnywhere.SyncApi.Translators) reads and writes.
using System;

namespace Google.GData.Extensions
{
    public static class ContactsRelationships
    {
        public const string IsHome = "http://schemas.google.com/g/2005#home";
        public const string IsWork = "http://schemas.google.com/g/2005#work";
        public const string IsOther = "http://schemas.google.com/g/2005#other";
    }

    public class CommonAttributesElement
    {
        public string Rel { get; set; }
        /// <summary>
        /// Home, Work and Other are read-only here and only compare Rel; in the real library
        /// setting one of them to true assigns the matching Rel.
        /// </summary>
        public bool Home { get { return Rel == ContactsRelationships.IsHome; } }
        public bool Work { get { return Rel == ContactsRelationships.IsWork; } }
        public bool Other { get { return Rel == ContactsRelationships.IsOther; } }
    }

    public class EMail : CommonAttributesElement { public string Address { get; set; } }
    public class PhoneNumber : CommonAttributesElement { public string Value { get; set; } }
    public class IMAddress : CommonAttributesElement { public string Address { get; set; } }
    public class StructuredPostalAddress : CommonAttributesElement { public string FormattedAddress { get; set; } }
    public class Website : CommonAttributesElement { public string Href { get; set; } }

    public class Organization : CommonAttributesElement
    {
        public string Title { get; set; }
        public string Name { get; set; }
    }

    public class Name
    {
        public string NamePrefix { get; set; }
        public string GivenName { get; set; }
        public string AdditonalName { get; set; }
        public string FamilyName { get; set; }
    }

    public class Where { public string ValueString { get; set; } }

    public class When
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool AllDay { get; set; }
    }

    public class Reminder
    {
        public enum ReminderMethod { unassigned, alert, email, sms, all, none }
        public DateTime AbsoluteTime { get; set; }
        public int Days { get; set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
        public ReminderMethod Method { get; set; }
    }

    public class Recurrence { public string Value { get; set; } }

    public class OriginalEvent
    {
        public string IdOriginal { get; set; }
        public When OriginalStartTime { get; set; }
        public string Href { get; set; }
    }
}
