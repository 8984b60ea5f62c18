// Stand-in for Google's data API client library (Google.GData.Client): only the members the Google
// translator (iAnywhere.SyncApi.Translators) calls. The Google Data server behind it is played by an in-memory store of feeds
// per signed-in account inside this process: entries inserted into a feed are kept there, queried,
// updated and deleted (one by one or in a batch).
using System;
using System.Collections.Generic;
using Google.GData.Calendar;

namespace Google.GData.Client
{
    public class AtomUri
    {
        public AtomUri(string content) { Content = content; }
        public string Content { get; set; }
        public override string ToString() { return Content; }
    }

    public class AtomBaseLink
    {
        public AtomUri Uri { get; set; }
        public string AbsoluteUri { get { return Uri == null ? null : Uri.Content; } }
    }

    public class AtomId : AtomBaseLink
    {
        public AtomId(string id) { Uri = new AtomUri(id); }
    }

    public class AtomLink : AtomBaseLink
    {
        public AtomLink(string href) { Uri = new AtomUri(href); }
        public AtomUri HRef { get { return Uri; } }
    }

    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }

    public class AtomContent
    {
        public string Content { get; set; }
    }

    public class AtomEntry
    {
        public AtomEntry()
        {
            Title = new AtomTextConstruct();
            Content = new AtomContent();
            Links = new List<AtomLink>();
        }

        public AtomId Id { get; set; }
        public DateTime Updated { get; set; }
        public AtomTextConstruct Title { get; set; }
        public AtomContent Content { get; set; }
        public List<AtomLink> Links { get; private set; }
        public AtomFeed Feed { get; set; }
        public Service Service { get; set; }
        public GDataBatchEntryData BatchData { get; set; }
        public AtomUri SelfUri { get { return Id == null ? null : Id.Uri; } }

        public void Delete()
        {
            Service.Delete(this);
        }
    }

    public class AtomFeed
    {
        public AtomFeed() { Title = new AtomTextConstruct(); Entries = new List<AtomEntry>(); }

        public AtomFeed(AtomFeed original) : this()
        {
            Id = original.Id;
            Title.Text = original.Title.Text;
            Service = original.Service;
            Batch = original.Batch;
        }

        public AtomId Id { get; set; }
        public AtomTextConstruct Title { get; private set; }
        public List<AtomEntry> Entries { get; private set; }
        public string NextChunk { get; set; }
        public string Batch { get; set; }
        public Service Service { get; set; }

        public T Insert<T>(T entry) where T : AtomEntry
        {
            return (T)Service.Insert(new Uri(Id.AbsoluteUri), entry);
        }
    }

    public enum GDataBatchOperationType { insert, update, delete, query }

    public class GDataBatchStatus
    {
        public int Code { get; set; }
        public string Reason { get; set; }
    }

    public class GDataBatchEntryData
    {
        public GDataBatchEntryData() { }
        public GDataBatchEntryData(GDataBatchOperationType type) { Type = type; }
        public GDataBatchOperationType Type { get; set; }
        public string Id { get; set; }
        public GDataBatchStatus Status { get; set; }
    }

    public class FeedQuery
    {
        public FeedQuery() { }
        public FeedQuery(string uri) { Uri = new Uri(uri); }
        public Uri Uri { get; set; }
    }

    public class ExtensionCollection<T> : List<T>
    {
        public new int Add(T item)
        {
            base.Add(item);
            return Count - 1;
        }
    }

    /// <summary>
    /// A service of the data API. The server's feeds are kept per account (the user name given to
    /// setUserCredentials); "default" in a feed address means that account.
    /// </summary>
    public class Service
    {
        static readonly Dictionary<string, List<AtomEntry>> server = new Dictionary<string, List<AtomEntry>>();
        static int lastId;
        string user = "";

        public Service(string applicationName) { ApplicationName = applicationName; }

        public string ApplicationName { get; private set; }

        public void setUserCredentials(string username, string password)
        {
            // The password is ignored and nothing is checked in this stub; the real Service keeps
            // both as credentials for authenticating its requests.
            user = username;
        }

        List<AtomEntry> FeedOf(string uri)
        {
            string key = user + " " + uri.TrimEnd('/');
            List<AtomEntry> entries;
            if (!server.TryGetValue(key, out entries))
                server[key] = entries = new List<AtomEntry>();
            return entries;
        }

        AtomFeed NewFeed(FeedQuery query, string uri)
        {
            AtomFeed feed = CreateFeed(query);
            feed.Id = new AtomId(uri);
            feed.Title.Text = user;
            feed.Service = this;
            feed.Batch = uri + "/batch";
            return feed;
        }

        protected virtual AtomFeed CreateFeed(FeedQuery query) { return new AtomFeed(); }

        public AtomFeed Query(FeedQuery query)
        {
            string uri = query.Uri.ToString().TrimEnd('/');
            AtomFeed feed = NewFeed(query, uri);
            foreach (AtomEntry entry in FeedOf(uri))
            {
                if (!Matches(query, entry))
                    continue;
                entry.Service = this;
                entry.Feed = feed;
                // The stored objects themselves are returned, so changing a queried entry changes
                // the store even without Update; the real library parses each response into new
                // entries.
                feed.Entries.Add(entry);
            }
            return feed;
        }

        /// <summary>
        /// Every entry matches here, so no query setting filters anything.
        /// </summary>
        protected virtual bool Matches(FeedQuery query, AtomEntry entry) { return true; }

        public AtomEntry Insert(Uri feedUri, AtomEntry entry)
        {
            string uri = feedUri.ToString().TrimEnd('/');
            entry.Id = new AtomId(uri + "/" + (++lastId));
            entry.Updated = DateTime.Now;
            entry.Service = this;
            entry.Feed = NewFeed(null, uri);
            // The server gives every stored event a status and a (possibly empty) location.
            EventEntry ev = entry as EventEntry;
            if (ev != null && ev.Status == null)
                ev.Status = new EventEntry.EventStatus { Value = "http://schemas.google.com/g/2005#event.confirmed" };
            if (ev != null && ev.Locations.Count == 0)
                ev.Locations.Add(new Google.GData.Extensions.Where { ValueString = "" });
            FeedOf(uri).Add(entry);
            return entry;
        }

        public AtomEntry Update(AtomEntry entry)
        {
            // Update only stamps the time and returns the same object, and a missing entry gives
            // InvalidOperationException; the real Service sends the entry and returns the server's
            // copy, failing with GDataRequestException.
            if (!FeedOf(FeedUriOf(entry)).Contains(entry))
                throw new InvalidOperationException("Entry not found: " + entry.Id.AbsoluteUri);
            entry.Updated = DateTime.Now;
            return entry;
        }

        public void Delete(AtomEntry entry)
        {
            if (!FeedOf(FeedUriOf(entry)).Remove(entry))
                throw new InvalidOperationException("Entry not found: " + entry.Id.AbsoluteUri);
        }

        public AtomFeed Batch(AtomFeed feed, Uri batchUri)
        {
            AtomFeed result = new AtomFeed(feed);
            int n = 0;
            foreach (AtomEntry entry in feed.Entries)
            {
                // Only delete operations are carried out; any insert, update or query entry is
                // reported 404 without being performed, whereas the real library sends each
                // operation to the server.
                bool done = entry.BatchData.Type == GDataBatchOperationType.delete && FeedOf(FeedUriOf(entry)).Remove(entry);
                result.Entries.Add(new AtomEntry
                {
                    Id = entry.Id,
                    BatchData = new GDataBatchEntryData(entry.BatchData.Type)
                    {
                        Id = (n++).ToString(),
                        Status = done ? new GDataBatchStatus { Code = 200, Reason = "Success" }
                                      : new GDataBatchStatus { Code = 404, Reason = "Not Found" }
                    }
                });
            }
            return result;
        }

        static string FeedUriOf(AtomEntry entry)
        {
            string id = entry.Id.AbsoluteUri;
            return id.Substring(0, id.LastIndexOf('/'));
        }
    }
}
