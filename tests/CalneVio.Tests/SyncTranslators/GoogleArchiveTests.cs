/*
 * Round-trips records through GoogleTrans archives using the GData client. One archive writes a
 * record and a second archive opened for the same user reads it back, so the checks see what was
 * stored and not what a single archive holds. OpenArchive builds an archive for a type number (1
 * in the contact test, 2 in the calendar tests), sets the credentials, selects the first data
 * source and reads the first field description before any record call. Each test puts a fresh GUID
 * in its user name, so records left by other runs are not counted.
 */
using System;
using Google.GData.Calendar;
using Google.GData.Client;
using iAnywhere.SyncApi.Translators.Google;
using Xunit;

namespace CalneVio.Tests.SyncTranslators
{
    public class GoogleArchiveTests
    {
        static GoogleBaseArchive OpenArchive(int type, string user)
        {
            GoogleBaseArchive archive = new GoogleTrans().CreateArchive(type);
            archive.SetCredentials(user, "secret");
            string name, id, fid, fname; bool leaf; int ftype, flags, order;
            // The data-source calls return 0 on success, while the field and record calls return
            // bools.
            Assert.Equal(0, archive.GetFirstDataSource(out name, out id, out leaf));
            Assert.Equal(0, archive.SelectDataSource(id));
            // At least one field description must be present for the selected data source.
            Assert.True(archive.GetFirstFieldInfo(out fname, out fid, out ftype, out flags, out order));
            return archive;
        }

        [Fact]
        public void ContactWrittenByOneArchiveReadsBackInAnother()
        {
            string user = "contacts-" + Guid.NewGuid().ToString("N");
            GoogleBaseArchive writer = OpenArchive(1, user);
            Assert.True(writer.StartAddNewRecord());
            Assert.True(writer.SetStringField("FirstName", "Ada"));
            // An apostrophe and an ampersand, both characters that XML must escape, have to come
            // back unchanged.
            Assert.True(writer.SetStringField("LastName", "O'Hara & Co"));
            Assert.True(writer.SetStringField("WorkEmail", "ada@example.com"));
            Assert.True(writer.SetDateField("Birthday", new DateTime(1815, 12, 10, 8, 0, 0)));
            string recordId = "", modified;
            // recordId goes in empty and comes out as the new record's id, which the reader then
            // looks up.
            Assert.True(writer.UpdateRecord(ref recordId, out modified, false));

            GoogleBaseArchive reader = OpenArchive(1, user);
            Assert.Equal(1, reader.GetRecordCount());
            Assert.True(reader.MoveFirstRecord());
            Assert.Equal(recordId, reader.GetRecordID());
            Assert.True(reader.GoToRecord(recordId));
            string first, last, email; DateTime birthday;
            Assert.True(reader.GetStringField("FirstName", out first));
            Assert.True(reader.GetStringField("LastName", out last));
            Assert.True(reader.GetStringField("WorkEmail", out email));
            Assert.True(reader.GetDateField("Birthday", out birthday));
            Assert.Equal("Ada", first);
            Assert.Equal("O'Hara & Co", last);
            Assert.Equal("ada@example.com", email);
            // The birthday was written at 8:00 but reads back at midnight of the same day, so only
            // the date part is kept.
            Assert.Equal(new DateTime(1815, 12, 10), birthday);
        }

        [Fact]
        public void AllDayEventEndDateReadsBackAsItsLastDay()
        {
            string user = "calendar-" + Guid.NewGuid().ToString("N");
            var service = new CalendarService("test");
            service.setUserCredentials(user, "secret");
            // A calendar whose link points at this user's private feed is inserted first, so the
            // archive has a calendar to list and select.
            var calendar = new CalendarEntry { TimeZone = "UTC" };
            calendar.Title.Text = "Main";
            calendar.Links.Add(new AtomLink("http://www.google.com/calendar/feeds/" + user + "/private/full"));
            service.Insert(new Uri("http://www.google.com/calendar/feeds/default/owncalendars/full"), calendar);

            GoogleBaseArchive writer = OpenArchive(2, user);
            Assert.True(writer.StartAddNewRecord());
            Assert.True(writer.SetStringField("What", "Holiday"));
            Assert.True(writer.SetStringField("Where", "Bob's B&B"));
            Assert.True(writer.SetDateField("StartDate", new DateTime(2024, 3, 5)));
            // The end is set to the day after the start, in the manner of an all-day event's
            // exclusive end.
            Assert.True(writer.SetDateField("EndDate", new DateTime(2024, 3, 6)));
            Assert.True(writer.SetBoolField("Reminder", false));
            string recordId = "", modified;
            Assert.True(writer.UpdateRecord(ref recordId, out modified, false));

            GoogleBaseArchive reader = OpenArchive(2, user);
            Assert.Equal(1, reader.GetRecordCount());
            Assert.True(reader.GoToRecord(recordId));
            string what, where; DateTime start, end;
            Assert.True(reader.GetStringField("What", out what));
            Assert.True(reader.GetStringField("Where", out where));
            Assert.True(reader.GetDateField("StartDate", out start));
            Assert.True(reader.GetDateField("EndDate", out end));
            Assert.Equal("Holiday", what);
            Assert.Equal("Bob's B&B", where);
            Assert.Equal(new DateTime(2024, 3, 5), start);
            // The stored end reads back as the start day itself, the event's last day, and not the
            // exclusive day after it.
            Assert.Equal(new DateTime(2024, 3, 5), end);

            // A second calendar chosen after the first one's events were counted shows its own (none).
            var other = new CalendarEntry { TimeZone = "UTC" };
            other.Title.Text = "Other";
            // The second calendar links to a feed whose user name ends in "-other", so it holds
            // none of the first calendar's events.
            other.Links.Add(new AtomLink("http://www.google.com/calendar/feeds/" + user + "-other/private/full"));
            service.Insert(new Uri("http://www.google.com/calendar/feeds/default/owncalendars/full"), other);
            GoogleBaseArchive both = OpenArchive(2, user);
            Assert.Equal(1, both.GetRecordCount());
            string name, otherId; bool leaf;
            // OpenArchive already took the first data source, so GetNextDataSource returns the
            // second calendar; its count must be 0, not the 1 counted before.
            Assert.Equal(0, both.GetNextDataSource(out name, out otherId, out leaf));
            Assert.Equal(0, both.SelectDataSource(otherId));
            Assert.Equal(0, both.GetRecordCount());
        }
    }
}
