// Stand-in for Google's data API client library (Google.GData.Contacts): the contacts service,
// query, feed and entry the Google translator (iAnywhere.SyncApi.Translators) uses.
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Contacts
{
    public class ContactEntry : AtomEntry
    {
        public ContactEntry()
        {
            Organizations = new ExtensionCollection<Organization>();
            Emails = new ExtensionCollection<EMail>();
            Phonenumbers = new ExtensionCollection<PhoneNumber>();
            PostalAddresses = new ExtensionCollection<StructuredPostalAddress>();
            Websites = new ExtensionCollection<Website>();
            IMs = new ExtensionCollection<IMAddress>();
        }

        public Name Name { get; set; }
        public string Birthday { get; set; }
        public ExtensionCollection<Organization> Organizations { get; private set; }
        public ExtensionCollection<EMail> Emails { get; private set; }
        public ExtensionCollection<PhoneNumber> Phonenumbers { get; private set; }
        public ExtensionCollection<StructuredPostalAddress> PostalAddresses { get; private set; }
        public ExtensionCollection<Website> Websites { get; private set; }
        public ExtensionCollection<IMAddress> IMs { get; private set; }
    }

    public class ContactsFeed : AtomFeed { }

    /// <summary>
    /// Only the address is kept here; the real ContactsQuery also carries paging settings such as
    /// the number of results and start index, none of which exist in this stub.
    /// </summary>
    public class ContactsQuery : FeedQuery
    {
        public ContactsQuery() { }
        public ContactsQuery(string uri) : base(uri) { }

        public static string CreateContactsUri(string user)
        {
            return "http://www.google.com/m8/feeds/contacts/" + user + "/full";
        }
    }

    public class ContactsService : Service
    {
        public ContactsService(string applicationName) : base(applicationName) { }

        protected override AtomFeed CreateFeed(FeedQuery query) { return new ContactsFeed(); }
    }
}
