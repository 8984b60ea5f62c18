using System;
using System.Collections.Generic;
using System.Web;

using Google.GData.Calendar;
using Google.GData.Client;
using Google.GData.Extensions;

namespace iAnywhere.SyncApi.Translators.Google
{
    /// <summary>
    /// Calendar archive on top of GoogleBaseArchive, from which come the Entries cursor, EditEntry
    /// and BaseEntry, fieldDataMap_, batchDeleteEntryList and the base save and delete steps that
    /// the overrides here wrap.
    /// </summary>
    internal class GoogleCalendarArchive : GoogleBaseArchive, IGoogleCalendarArchive
    {
        /// <summary>
        /// Describes one occurrence exception read from the feed. It splits the event ID at its
        /// first underscore into the base event ID and the occurrence timestamp, and records
        /// whether Google marks the occurrence canceled (deleted) or not (modified).
        /// </summary>
        public class EventRecurrenceException
        {
            /// <summary>
            /// DateString format:
            /// https://tools.ietf.org/html/rfc5545#section-3.3.5
            /// </summary>
            public string DateString
            {
                // Formats the parsed occurrence time with a trailing Z, e.g. 2008-08-19 10:30:00
                // gives "20080819T103000Z". An ID with no underscore leaves dt_ at
                // DateTime.MinValue, which formats as "00010101T000000Z".
                get
                {
                    // Midnight is indicated by "T000000Z" (e.g.,20080819T000000Z)
                    return dt_.ToString("yyyyMMddTHHmmss") + "Z";
                }
            }

            /// <summary>
            /// The full event ID, base ID plus underscore suffix, which serves as the record ID of
            /// the exception.
            /// </summary>
            public string ExceptionRecordId
            {
                get { return exceptionRecordId_; }
            }

            public string BaseRecordId
            {
                get { return baseRecordId_; }
            }

            public GoogleCalendarArchive.EventExceptionStatus Status
            {
                get { return status_; }
            }

            public EventRecurrenceException(global::Google.GData.Calendar.EventEntry eventEntry)
            {
                // Only the canceled status URI counts as a deletion; any other status value is
                // treated as a modified occurrence.
                string googleTag = (eventEntry.Status).Value;

                if (googleTag.CompareTo("http://schemas.google.com/g/2005#event.canceled") == 0)
                {
                    status_ = GoogleCalendarArchive.EventExceptionStatus.eventExceptionStatusDel;
                }
                else
                {
                    status_ = GoogleCalendarArchive.EventExceptionStatus.eventExceptionStatusMod;
                }

                exceptionRecordId_ = eventEntry.EventId;
                // The first underscore splits the ID. With no underscore, the whole ID is treated
                // as its own base and no occurrence date is known.
                int pos = exceptionRecordId_.IndexOf("_");
                if (pos < 0)
                {
                    baseRecordId_ = exceptionRecordId_;
                    dt_ = DateTime.MinValue;
                }
                else
                {
                    baseRecordId_ = exceptionRecordId_.Substring(0, pos);
                    // ++pos runs before the length argument is evaluated, so this takes everything
                    // after the underscore. Example: "abc_20080819T103000Z" yields base "abc" and
                    // strTime "20080819T103000Z".
                    string strTime = exceptionRecordId_.Substring(++pos, exceptionRecordId_.Length - pos);
                    int nYear = int.Parse(strTime.Substring(0, 4));
                    int nMonth = int.Parse(strTime.Substring(4, 2));
                    int nDay = int.Parse(strTime.Substring(6, 2));
                    // Offsets 9, 11 and 13 skip the 'T' at offset 8, so the example gives hour 10,
                    // minute 30 and second 0, and any trailing Z is ignored. A suffix shorter than
                    // 15 characters, or one with non-digits in those places, makes Substring or
                    // int.Parse throw out of the constructor.
                    int nHour = int.Parse(strTime.Substring(9, 2));
                    int nMinute = int.Parse(strTime.Substring(11, 2));
                    int nSecond = int.Parse(strTime.Substring(13, 2));
                    // This DateTime constructor gives an unspecified Kind; no time-zone conversion
                    // is applied to the parsed value.
                    dt_ = new DateTime(nYear, nMonth, nDay, nHour, nMinute, nSecond);
                }
            }

            public DateTime Date
            {
                get { return dt_; }
            }

            private DateTime dt_;
            private string baseRecordId_;
            //sBaseRecordId + _ + dt_ = eventEntry.EventId
            private string exceptionRecordId_;
            private GoogleCalendarArchive.EventExceptionStatus status_;
        }

        /// <summary>
        /// This class is an entry in a map to map a base record ID to all of its exception records.  This calendar implementation will
        /// allow Pocket PC 2002 calendar to interoperate with Outlook.  Pocket PC will sync with the device IsDeleted flag.  When
        /// Pocket PC changes an exception record, this will just mark the instance of that record as deleted in the
        /// base record's recurrence string.  Google needs an actua entry to be created, so we add these tweaks
        /// to ensure that happens.
        /// 
        /// The IsDeleted property of an occurrence exception record will
        /// be modified by the device, but Google only recognizes the EventStatus field.
        /// </summary>
        protected class EventRecurrenceExceptionList : List<EventRecurrenceException>
        {
            public EventRecurrenceExceptionList()
            {
            }
        }

        /// <summary>
        /// Groups exceptions by base event ID, so the exceptions of the current base record are
        /// found with one dictionary lookup. LoadEntries fills it, and the exception getters and
        /// GetModifiedInfo read it.
        /// </summary>
        protected class EventRecurrenceExceptionMap : Dictionary<string, EventRecurrenceExceptionList>
        {
            public EventRecurrenceExceptionMap()
            {
            }

            /// <summary>
            /// Creates the list on the first exception for a base ID and appends to it afterwards.
            /// Repeated entries are kept in feed order and nothing is overwritten.
            /// </summary>
            public void AddRecurrenceException(EventRecurrenceException eventRecurrenceException)
            {
                string baseRecordId = eventRecurrenceException.BaseRecordId;
                EventRecurrenceExceptionList exceptionList = null;
                if (TryGetValue(baseRecordId, out exceptionList) == false)
                {
                    exceptionList = new EventRecurrenceExceptionList();
                    exceptionList.Add(eventRecurrenceException);
                    this.Add(baseRecordId, exceptionList);
                }
                else
                {
                    exceptionList.Add(eventRecurrenceException);
                }
            }
        }

        private Dictionary<string, int> reminderTimeAdjustmentMap_;
        /// <summary>
        /// Null until LoadEntries runs; the exception getters treat null as no exceptions loaded.
        /// Keyed by the base-ID prefix of each exception ID.
        /// </summary>
        private EventRecurrenceExceptionMap eventRecurrenceExceptionMap_;
        /// <summary>
        /// Time zone ID of the selected calendar, captured in LoadEntries and written into both
        /// TZID parameters by WrapRecurrenceString.
        /// </summary>
        private string calendarTimeZone_;
        /// <summary>
        /// Reminder flag received through SetBoolField for the record being edited; UpdateRecord
        /// removes reminders while it is false. Reset by StartEditRecord and NewEntry.
        /// </summary>
        private bool reminderSet_;
        /// <summary>
        /// Occurrence-exception entries kept apart from Entries, so ordinary record iteration does
        /// not include them. They are looked up by ID in GoToExceptionRecord and GetModifiedInfo
        /// and appended to batch deletes.
        /// </summary>
        private EntryCollection<AtomEntry> recurExceptionEntryCollection_ = new EntryCollection<AtomEntry>();
        /// <summary>
        /// Reminder moment assembled from the separate ReminderDate and ReminderTime fields.
        /// MinValue means neither value arrived for this record.
        /// </summary>
        private DateTime inboundReminderDate_ = DateTime.MinValue;

        /// <summary>
        /// The exception map stays null until a calendar is loaded, which the exception getters
        /// rely on.
        /// </summary>
        public GoogleCalendarArchive()
            : base(2)
        {
            reminderTimeAdjustmentMap_ = new Dictionary<string, int>();
            eventRecurrenceExceptionMap_ = null;
        }

        public override int GetExceptionRecordCount()
        {
            if (null == eventRecurrenceExceptionMap_)
                return rsSuccess; // Indicates no exception records

            // Exceptions are found by the ID of the record the Entries cursor is on, so the caller
            // must position Entries on the base event first. An ID with no exceptions gives 0.
            string recordId = Entries.CurrentEntryId;
            EventRecurrenceExceptionList exceptionList = null;
            int nExceptions = 0;
            if (eventRecurrenceExceptionMap_.TryGetValue(recordId, out exceptionList))
            {
                if (null != exceptionList)
                    nExceptions = exceptionList.Count;
            }
            return nExceptions;
        }

        /// <summary>
        /// Reports the nIndex-th exception of the current base record. An nIndex outside the list
        /// throws inside the try, which leaves the ref arguments unchanged and returns false.
        /// </summary>
        public override bool GetExceptionRecordInfo(int nIndex, ref string sDate, ref string sExceptionRecId, ref bool bIsDeleted)
        {
            if (null == eventRecurrenceExceptionMap_)
                return false; // Indicates there are no exception records.

            bool bSuccess = false;
            string recordId = Entries.CurrentEntryId;
            EventRecurrenceExceptionList exceptionList = null;
            if (eventRecurrenceExceptionMap_.TryGetValue(recordId, out exceptionList))
            {
                if (null != exceptionList)
                {
                    try
                    {
                        EventRecurrenceException excRec = exceptionList[nIndex];
                        // Canceled occurrences are reported as deleted; every other status is
                        // reported as a modified occurrence with its own record ID.
                        bIsDeleted = (excRec.Status == EventExceptionStatus.eventExceptionStatusDel);
                        sExceptionRecId = excRec.ExceptionRecordId;
                        sDate = excRec.DateString;
                        bSuccess = true;
                    }
                    catch (Exception) { }
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Returns the version string used for change detection: the Updated time in ticks as a
        /// decimal string, or "" if reading the current entry fails.
        /// </summary>
        public override string GetModifiedInfo()
        {
            string nModifiedData = "";
            try
            {
                EventEntry baseEntry = (EventEntry)Entries.CurrentEntry;
                DateTime entryUpdatedDate = baseEntry.Updated;
                // Exceptions could have been modified, which results in cell phone getting locked out for subsequent
                // syncs because it believes our record is older than its.
                if (null != baseEntry.Recurrence)
                {
                    EventRecurrenceExceptionList exceptionList = null;
                    try
                    {
                        if (eventRecurrenceExceptionMap_.TryGetValue(baseEntry.EventId, out exceptionList))
                        {
                            foreach (EventRecurrenceException rec in exceptionList)
                            {
                                string exceptionRecordId = rec.ExceptionRecordId;
                                for (int i = 0; i < recurExceptionEntryCollection_.Count; i++)
                                {
                                    // MoveToEntry fetches the exception entry by its record ID
                                    // from the separate exception collection, not from Entries.
                                    AtomEntry entry = recurExceptionEntryCollection_.MoveToEntry(exceptionRecordId);
                                    if (entry.Updated > entryUpdatedDate)
                                        entryUpdatedDate = entry.Updated;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while reading exceptions is only logged; the base event's
                        // Updated time is still returned.
                        AddGenericError("GoogleCalendarArchive.GetModifiedInfo (reading exception modification info)", ex);
                    }
                    finally
                    {
                        // Re-positions Entries on the base event even after an error, restoring
                        // the cursor that the other per-record calls depend on.
                        Entries.MoveToEntry(baseEntry.EventId);
                    }
                }
                nModifiedData = entryUpdatedDate.Ticks.ToString();
            }
            catch (Exception ex)
            {
                AddGenericError("GoogleCalendarArchive.GetModifiedInfo", ex);
            }
            return nModifiedData;
        }

        /// <summary>
        /// Picks which When in Times belongs to the base event. Null Times gives -1 because the
        /// loop never runs, an empty list gives -1, and a single When gives 0. Several give the
        /// index of the earliest StartTime, with the first one kept on a tie; starts of 10:00,
        /// 09:00 and 09:00 give 1.
        /// </summary>
        protected int GetBaseEventTimeIndex(EventEntry eventEntry)
        {
            int index = -1;
            if (null != eventEntry.Times)
                index = eventEntry.Times.Count;

            if (0 == index || 1 == index)
            {
                return index - 1;
            }

            // The earlier time is likely the base record.
            DateTime minDt = DateTime.MaxValue;
            int baseIndex = -1;
            for (int i = 0; i < index; ++i)
            {
                DateTime dt = eventEntry.Times[i].StartTime;
                if (dt < minDt)
                {
                    minDt = dt;
                    baseIndex = i;
                }
            }
            return baseIndex;
        }

        /// <summary>
        /// Reads the value of one property line, such as DTSTART or DTEND, from the recurrence
        /// block of the entry Entries is positioned on. Returns MinValue when there is no block, no
        /// such property, or no colon or CRLF after it.
        /// </summary>
        private DateTime GetRecurrenceDate(string fieldName)
        {
            DateTime date = DateTime.MinValue;
            // Start by getting the recurrence block
            string recurrenceString;
            GetRecurrenceString(out recurrenceString);
            if ("" != recurrenceString)
            {
                int startPos = recurrenceString.IndexOf(fieldName);
                if (-1 != startPos)
                {
                    // The value starts after the first colon following the property name, so
                    // parameters such as ;TZID=zone are skipped. Example:
                    // "DTSTART;TZID=zone:20080819T103000\r\n" gives "20080819T103000".
                    int startNumberPos = recurrenceString.IndexOf(":", startPos);
                    if (-1 != startNumberPos)
                    {
                        int endLinePos = recurrenceString.IndexOf("\r\n", startNumberPos);
                        if (-1 != endLinePos)
                        {
                            // ++startNumberPos is evaluated before the length, so the substring
                            // runs from just after the colon up to the CRLF.
                            string dateString = recurrenceString.Substring(++startNumberPos, endLinePos - startNumberPos);
                            if ("" != dateString)
                            {
                                int year = int.Parse(dateString.Substring(0, 4));
                                int month = int.Parse(dateString.Substring(4, 2));
                                int day = int.Parse(dateString.Substring(6, 2));

                                // A date-only value such as "20080819" yields midnight. Otherwise
                                // offsets 9, 11 and 13 read HHmmss after the 'T', so
                                // "20080819T103000" gives 10:30:00. Malformed values throw to the
                                // caller.
                                int hour = 0;
                                int minute = 0;
                                int second = 0;

                                // If there is a time, convert it
                                if (dateString.Length > 8)
                                {
                                    hour = int.Parse(dateString.Substring(9, 2));
                                    minute = int.Parse(dateString.Substring(11, 2));
                                    second = int.Parse(dateString.Substring(13, 2));
                                }

                                date = new DateTime(year, month, day, hour, minute, second);
                            }
                        }
                    }
                }
            }
            return date;
        }

        /// <summary>
        /// DTSTART of the current entry's recurrence, or MinValue when that entry does not repeat.
        /// </summary>
        private DateTime GetRecurrenceStartDate()
        {
            return GetRecurrenceDate("DTSTART");
        }

        private DateTime GetRecurrenceEndDate()
        {
            return GetRecurrenceDate("DTEND");
        }

        /// <summary>
        /// Loads the exception entry with this ID into fieldDataMap_, so later Get*Field calls read
        /// the exception's values. The recurrence-derived dates inside GetFieldDataMap still come
        /// from the entry Entries is on.
        /// </summary>
        public override bool GoToExceptionRecord(string id)
        {
            return GetFieldDataMap(recurExceptionEntryCollection_.MoveToEntry(id), fieldDataMap_);
        }

        public override bool StartEditRecord(string strRecordID)
        {
            bool bSuccess = false;
            try
            {
                // Reminder state is per record. Clearing it before the base call keeps a reminder
                // from the previous record from being applied to this one.
                inboundReminderDate_ = DateTime.MinValue;
                reminderSet_ = false;
                bSuccess = base.StartEditRecord(strRecordID);
            }
            catch (Exception ex)
            {
                AddGenericError("GoogleCalendarArchive.StartEditRecord", ex);
            }
            return bSuccess;
        }

        /// <summary>
        /// Copies one string field into EditEntry. Unknown field IDs are ignored and still report
        /// success; a failure is logged with the field ID and value and returns false.
        /// </summary>
        public override bool SetStringField(string strFieldID, string strFieldData)
        {
            bool bSuccess = false;

            // Every string field is stored as given, so GetFieldDataMap reads back the same text.
            string encodedField = strFieldData;
            try
            {
                if ("What" == strFieldID)
                {
                    EditEntry.Title.Text = encodedField;
                }
                else if ("Where" == strFieldID)
                {
                    int err = -1;
                    // Where is kept in the first location. One empty Where is added when the entry
                    // has none, and an Add result of -1 leaves the entry unchanged.
                    if (((EventEntry)EditEntry).Locations.Count == 0)
                    {
                        err = ((EventEntry)EditEntry).Locations.Add(new global::Google.GData.Extensions.Where());
                    }
                    else
                    {
                        err = 0;
                    }

                    if (err != -1)
                    {
                        ((EventEntry)EditEntry).Locations[0].ValueString = encodedField;
                    }
                }
                else if ("Description" == strFieldID)
                {
                    // Text longer than GetMaxDescriptionLength() is cut to that many leading
                    // characters; with a limit of 1000, a 1500-character text keeps characters 0
                    // to 999.
                    if (encodedField.Length > GetMaxDescriptionLength())
                    {
                        encodedField = encodedField.Substring(0, GetMaxDescriptionLength());
                    }

                    EditEntry.Content.Content = encodedField;
                }

                bSuccess = true;
            }
            catch (Exception ex)
            {
                Add2ParameterError("GoogleCalendarArchive.SetStringField", strFieldID, encodedField, ex);
            }

            return bSuccess;
        }

        /// <summary>
        /// The EventEntry should always have a When element, but if it doesn't, add one.
        /// </summary>
        /// <param name="eventEntry">The event entry.</param>
        /// <returns></returns>
        private bool EnsureEventTimesExist(EventEntry eventEntry)
        {
            // Null Times cannot be repaired here and yields false, so callers skip their change.
            // An empty list gets one blank When so that Times[0] can be indexed.
            if (null==eventEntry.Times)
            {
                return false;
            }
            if (0 == eventEntry.Times.Count)
            {
                global::Google.GData.Extensions.When when = new global::Google.GData.Extensions.When();
                eventEntry.Times.Add(when);
            }
            return eventEntry.Times.Count > 0;
        }

        /// <summary>
        /// Date fields change only the date part of a stored DateTime and SetTimeField only the
        /// time part, so a date and its time can arrive in either order and still combine.
        /// StartDate and EndDate go to Times[0]; ReminderDate is buffered for UpdateRecord.
        /// </summary>
        public override bool SetDateField(string strFieldID, DateTime dtFieldData)
        {
            bool result = false;

            try
            {
                if ("StartDate" == strFieldID)
                {
                    if (EnsureEventTimesExist((EventEntry)EditEntry))
                    {
                        // Example: a stored start of 2008-01-01 14:30 and an incoming 2008-08-19
                        // give 2008-08-19 14:30.
                        DateTime dt = ((EventEntry)EditEntry).Times[0].StartTime;
                        SetDatePortionOfDateTime(ref dt, dtFieldData);
                        ((EventEntry)EditEntry).Times[0].StartTime = dt;
                    }
                }
                else if ("EndDate" == strFieldID)
                {
                    if (EnsureEventTimesExist((EventEntry)EditEntry))
                    {
                        DateTime dt = ((EventEntry)EditEntry).Times[0].EndTime;
                        SetDatePortionOfDateTime(ref dt, dtFieldData);
                        ((EventEntry)EditEntry).Times[0].EndTime = dt;
                    }
                }
                else if ("ReminderDate" == strFieldID)
                {
                    // Buffered rather than written, because the reminder becomes an offset from
                    // the event start, which UpdateRecord works out once the start fields are in.
                    SetDatePortionOfDateTime(ref inboundReminderDate_, dtFieldData);
                }

                result = true;
            }
            catch (Exception ex)
            {
                Add2ParameterError("GoogleCalendarArchive.SetDateTimeField", strFieldID, dtFieldData, ex);
            }
            return result;
        }

        /// <summary>
        /// Updates a dateTime for the Date portion with date's Date porton. The Time portion of the dateTime is retained.
        /// </summary>
        /// <param name="dateTime">The date time</param>
        /// <param name="date">The date</param>
        protected void SetDatePortionOfDateTime(ref DateTime dateTime, DateTime date)
        {
            // The time of day of the incoming date is dropped. The result takes its Kind from
            // date, since date.Date keeps the Kind and adding a TimeSpan does not change it.
            TimeSpan timeSpan = dateTime.TimeOfDay;
            dateTime = date.Date;
            dateTime += timeSpan;
        }
       
        /// <summary>
        /// Updates a dateTime for the Time portion using timeSpan.  The Date portion of the DateTime is retained.
        /// </summary>
        /// <param name="dateTime">The date time</param>
        /// <param name="timeSpan">The time span</param>
        protected void SetTimePortionOfDateTime(ref DateTime dateTime, TimeSpan timeSpan)
        {
            // Example: 2008-08-19 14:30 with a span of 09:15 gives 2008-08-19 09:15. A span of a
            // day or more would carry into a later date.
            DateTime newDateTime = dateTime.Date;
            newDateTime += timeSpan;
            dateTime = newDateTime;
        }

        /// <summary>
        /// Only the TimeOfDay of dtFieldData is used; its date part is ignored for every field.
        /// </summary>
        public override bool SetTimeField(string strFieldID, DateTime dtFieldData)
        {
            bool bSuccess = false;
            try
            {
                if ("StartTime" == strFieldID)
                {
                    if (EnsureEventTimesExist((EventEntry)EditEntry))
                    {
                        DateTime dt = ((EventEntry)EditEntry).Times[0].StartTime;
                        SetTimePortionOfDateTime(ref dt, dtFieldData.TimeOfDay);
                        ((EventEntry)EditEntry).Times[0].StartTime = dt;
                    }
                }
                else if ("EndTime" == strFieldID)
                {
                    if (EnsureEventTimesExist((EventEntry)EditEntry))
                    {
                        DateTime dt = ((EventEntry)EditEntry).Times[0].EndTime;
                        SetTimePortionOfDateTime(ref dt, dtFieldData.TimeOfDay);
                        ((EventEntry)EditEntry).Times[0].EndTime = dt;
                    }
                }
                else if ("ReminderTime" == strFieldID)
                {
                    // Saved into record with UpdateRecord() once the reminder flag is known.
                    SetTimePortionOfDateTime(ref inboundReminderDate_, dtFieldData.TimeOfDay);
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                Add2ParameterError("GoogleCalendarArchive.SetDateTimeField", strFieldID, dtFieldData, ex);
            }
            return bSuccess;
        }

        /// <summary>
        /// Reminder is only buffered in reminderSet_, and UpdateRecord later adds, updates or
        /// clears the reminder. Repeat is accepted without effect because recurrence arrives
        /// through SetRecurrenceString.
        /// </summary>
        public override bool SetBoolField(string strFieldID, bool bFieldData)
        {
            bool bSuccess = false;
            try
            {
                if ("Reminder" == strFieldID)
                {
                    reminderSet_ = bFieldData;
                }
                else if ("Repeat" == strFieldID)
                {
                    // Ignore
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                Add2ParameterError("GoogleCalendarArchive.SetBoolField", strFieldID, bFieldData, ex);
            }
            return bSuccess;
        }

        /// <summary>
        /// Reads from fieldDataMap_, which GetFieldDataMap filled for the current or exception
        /// record, and returns only the date part. An ID not in the map returns false with
        /// MinValue.
        /// </summary>
        public override bool GetDateField(string strFieldID, out DateTime dtFieldData)
        {
            bool bSuccess = false;
            dtFieldData = DateTime.MinValue;
            try
            {
                FieldData fd = new FieldData();
                DateTime dateTime = DateTime.MinValue;
                if (fieldDataMap_.TryGetValue(strFieldID, out fd))
                {
                    if ("EndDate" == strFieldID)
                    {
                        bSuccess = fd.GetData(ref dateTime);

                        DateTime startDate = DateTime.MinValue;
                        if (fieldDataMap_.TryGetValue("StartDate", out fd))
                        {
                            fd.GetData(ref startDate);

                            // An end date after the start with both times exactly at midnight is
                            // treated as an all-day span with an exclusive end, so one day is
                            // taken off. Example: a start of 2008-08-19 00:00 and an end of
                            // 2008-08-20 00:00 report an end date of 2008-08-19. A missing
                            // StartTime or EndTime stays TimeSpan.MinValue, which is not zero, so
                            // no day is taken off.
                            if (dateTime.CompareTo(startDate) > 0)
                            {
                                TimeSpan startTime = TimeSpan.MinValue;
                                if (fieldDataMap_.TryGetValue("StartTime", out fd))
                                {
                                    fd.GetData(ref startTime);
                                }
                                bool startTimeIsZero = startTime.Equals(TimeSpan.Zero);

                                TimeSpan endTime = TimeSpan.MinValue;
                                if (fieldDataMap_.TryGetValue("EndTime", out fd))
                                {
                                    fd.GetData(ref endTime);
                                }
                                bool endTimeIsZero = endTime.Equals(TimeSpan.Zero);

                                if ((true == startTimeIsZero) && (true == endTimeIsZero))
                                {
                                    dateTime = dateTime.AddDays(-1);
                                }
                            }
                        }

                        // bSuccess reflects only the EndDate read; a missing StartDate just skips
                        // the adjustment.
                        if (true == bSuccess)
                        {
                            dtFieldData = dateTime.Date;
                        }
                    }
                    else
                    {
                        bSuccess = fd.GetData(ref dateTime);
                        if (true == bSuccess)
                        {
                            dtFieldData = dateTime.Date;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Add1ParameterError("GoogleCalendarArchive.GetDateField", strFieldID, ex);
            }

            return bSuccess;
        }

        /// <summary>
        /// Sends the exception built in EditEntry to the server. A canceled exception deletes the
        /// matching instance already on the server; any other exception is inserted as a new entry.
        /// strModifiedInfo stays "NA" and strRecordID stays "" unless one of these completes, and
        /// any exception is logged and gives false.
        /// </summary>
        private bool InsertExceptionRecord(out string strRecordID, out string strModifiedInfo, bool bAddingRecord)
        {
            bool bSuccess = false;
            strModifiedInfo = "NA";
            strRecordID = "";
            try
            {
                EventQuery query = new EventQuery();
                // SingleEvents expands recurring events into individual instances, so the window
                // query returns the occurrences of a series rather than only the series entry.
                query.SingleEvents = true;

                // The feed URI is the first link of the selected calendar entry, the same entry
                // CalendarDataSource holds.
                query.Uri = new System.Uri(((global::Google.GData.Client.AtomEntry)((CalendarDataSource)m_selectedDataSource).CalendarEntry).Links[0].HRef.Content);
                // Note:  for the exception record, the startDateTime and endDateTime are actually the same, which would be the same
                // as the original start and end time of the recurring event from which it was derived
                query.StartTime = ((EventEntry)EditEntry).Times[0].StartTime;
                query.EndTime = ((EventEntry)EditEntry).Times[0].EndTime;

                // Only instances inside the EditEntry start-to-end window come back, which narrows
                // the search to the occurrence being changed.
                EventFeed feed = ((CalendarService)GoogleService).Query(query);
                if (true == IsDeleted(EditEntry))
                {
                    // Is an existing entry there?
                    EventEntry entry = null;
                    // The first returned instance whose ID starts with the base event ID and has
                    // an exception suffix is taken as the one to delete.
                    foreach (EventEntry ee in feed.Entries)
                    {
                        if (EventEntryIsInstanceOf(ee, (EventEntry)BaseEntry))
                        {
                            entry = ee;
                            break;
                        }
                    }

                    if (null != entry)
                    {
                        strRecordID = entry.EventId;
                        entry.Delete();
                        // The Updated value of the deleted entry becomes the version string.
                        strModifiedInfo = entry.Updated.Ticks.ToString();
                    } // ELSE Didn't exist as record, so we actually don't need to Delete the record we create here
                }
                else
                {
                    // The entry returned by the server, not EditEntry, is added to Entries and
                    // supplies the new record ID and version ticks.
                    EventEntry editEntry = feed.Insert<AtomEntry>(EditEntry) as global::Google.GData.Calendar.EventEntry;
                    Entries.Add(editEntry);
                    strRecordID = editEntry.EventId;
                    strModifiedInfo = ((global::Google.GData.Client.AtomEntry)editEntry).Updated.Ticks.ToString();
                }

                bSuccess = true;
            }
            catch (Exception ex)
            {
                AddGenericError("GoogleCalendarArchive.InsertExceptionRecord", ex);
            }
            return bSuccess;
        }

        /// <summary>
        /// True when the entry has an exception suffix and its ID begins with the base event ID;
        /// "abc_20080819T103000Z" is an instance of "abc".
        /// </summary>
        private bool EventEntryIsInstanceOf(EventEntry entry, EventEntry baseEvent)
        {
            return (IsExceptionRecord(entry) && 0 == entry.EventId.IndexOf(baseEvent.EventId));
        }

        /// <summary>
        /// Note that when adding a record occurrence exception, this method will be called before AddRecurringException()
        /// which means that the recurrence string will have already been set.  So when the record occurrence exception gets
        /// created in that method, it has an untinted recurrence string.
        /// </summary>
        /// <param name="strRecordID">An [out] argument containing the desired recordId of the saved record.</param>
        /// <param name="strModifiedInfo">An [out] argument containing the record version info of the newly saved record</param>
        /// <param name="bPreSavingBaseRecord">If true, this call to UpdateRecord() is just prior to an AddRecurringException() call. </param>
        public override bool UpdateRecord(ref string strRecordID, out string strModifiedInfo, bool bPreSavingBaseRecord)
        {
            // Update the reminder date -- before class level call to base, because bSetReminderDate may be altered
            if (!bBaseRecordPreSaved_)
            {
                // Without the reminder flag, any existing reminders are removed, so a reminder
                // turned off on the other side is cleared on the server.
                if (false == reminderSet_)
                {
                    if (null != ((EventEntry)EditEntry).Reminders && ((EventEntry)EditEntry).Reminders.Count > 0)
                        ((EventEntry)EditEntry).Reminders.Clear();
                }
                else
                {
                    // The reminder becomes an offset before Times[0].StartTime. Example: a start
                    // of 10:00 and a reminder at 09:45 the same day give a 15-minute span, stored
                    // as Days 0, Hours 0, Minutes 15 with the alert method; seconds are dropped. A
                    // reminder after the start, or no buffered reminder moment, leaves existing
                    // reminders as they are.
                    if (DateTime.MinValue != inboundReminderDate_ && null != ((EventEntry)EditEntry).Reminders)
                    {
                        DateTime pocketEventStart = ((EventEntry)EditEntry).Times[0].StartTime;
                        if (pocketEventStart >= inboundReminderDate_)
                        {
                            TimeSpan tmSpanAdjustment = pocketEventStart - inboundReminderDate_;
                            // Only the first reminder is created or overwritten; any further
                            // reminders stay untouched.
                            if (0 == ((EventEntry)EditEntry).Reminders.Count)
                            {
                                Reminder rm = new Reminder();
                                if (null != rm)
                                {
                                    rm.Days = tmSpanAdjustment.Days;
                                    rm.Hours = tmSpanAdjustment.Hours;
                                    rm.Minutes = tmSpanAdjustment.Minutes;
                                    rm.Method = Reminder.ReminderMethod.alert;
                                    ((EventEntry)EditEntry).Reminders.Add(rm);
                                }
                            }
                            else
                            {
                                Reminder rm = ((EventEntry)EditEntry).Reminders[0];
                                if (null != rm)
                                {
                                    rm.Days = tmSpanAdjustment.Days;
                                    rm.Hours = tmSpanAdjustment.Hours;
                                    rm.Minutes = tmSpanAdjustment.Minutes;
                                    rm.Method = Reminder.ReminderMethod.alert;
                                }
                            }
                        }
                    }
                }

                // A pre-save made before adding an exception skips the all-day detection.
                if (!bBaseRecordPreSaved_ && !bPreSavingBaseRecord)
                {
                    // auto detect all-day events by event end and start time both 0.
                    When targetTime = ((EventEntry)EditEntry).Times[0];
                    DateTime endDate = targetTime.EndTime;
                    DateTime startDate = targetTime.StartTime;
                    // A midnight start and end, e.g. 2008-08-19 00:00 to 2008-08-20 00:00, mark
                    // the event all-day. GetDateField applies the matching one-day shift when the
                    // end date is read back.
                    if (endDate.TimeOfDay == TimeSpan.Zero && startDate.TimeOfDay == TimeSpan.Zero)
                    {
                        // All-day event.
                        ((EventEntry)EditEntry).Times[0].AllDay = true;
                    }
                }

                // Must come after the reminder and all-day steps, which read Times[0]. Once Times
                // is cleared, a new recurring event carries its times only in the DTSTART and
                // DTEND lines written by SetRecurrenceString.
                if (m_bAddingRecord && (null != ((EventEntry)EditEntry).Recurrence) && null != ((EventEntry)EditEntry).Recurrence.Value && ((EventEntry)EditEntry).Recurrence.Value.Length > 0)
                {
                    // Workaround for setting Recurrence.Value.
                    // Google places the relevant fields (startTime, endTime) inside EventEntry.Recurrence.Value, overriding 
                    // fields already specified within EventEntry.Times[0].StartTime and EventEntry.Times[0].EndTime, so the
                    // times are cleared and only the recurrence block is sent.
                    ((EventEntry)EditEntry).Times.Clear();
                }
            }
            // The base class performs the actual save and fills in the record ID and version
            // string.
            return base.UpdateRecord(ref strRecordID, out strModifiedInfo, bPreSavingBaseRecord);
        }

        public override int BeginBatchDeleteAllRecords()
        {
            // Exception entries are appended only after the base class has queued the ordinary
            // entries and reported success, so a delete-all also removes occurrence exceptions.
            // Capacity is raised first so that the additions do not grow the list repeatedly.
            int result = base.BeginBatchDeleteAllRecords();

            if (rsSuccess == result)
            {
                batchDeleteEntryList.Capacity += recurExceptionEntryCollection_.Count;
                bool bResult = recurExceptionEntryCollection_.MoveFirstEntry();
                while (true == bResult)
                {
                    batchDeleteEntryList.Add(recurExceptionEntryCollection_.CurrentEntry);
                    bResult = recurExceptionEntryCollection_.MoveNextEntry();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes a count ofentries from the beginning of the batch delete entry list.  When the
        /// operation is complete, sets common entryCollection indexes to invalid positions so that
        /// the Archive can relocate the first and last entries.
        /// </summary>
        /// <param name="nBatchSize">Count of items to delete from the start of the batch delete collection.</param>
        /// <returns>rsSuccess, rsEfailed, or rsEof</returns>
        public override int BatchDeleteAllRecords(int nBatchSize)
        {
            int result = base.BatchDeleteAllRecords(nBatchSize);

            if (rsEof == result)
            {
                // Subclasses must clear exception collections on eof (When the entire batch operation is
                // complete). If an action in the middle of the batch process fails, the subclass should
                // retain the objects, because TranslatorServer may maintain entryCollection pointers
                // so that the batch process can continue after the premature failure is resolved. In this
                // the Google list may be getting repopulated on incremental sync, and the list entries
                // will cause the subsequent batch delete operation to fail.
                if (recurExceptionEntryCollection_ != null)
                {
                    recurExceptionEntryCollection_.Clear();
                }
                if (eventRecurrenceExceptionMap_ != null)
                {
                    eventRecurrenceExceptionMap_.Clear();
                }
            }

            return result;
        }

        /// <summary>
        /// Only when the base delete-all returns false, the exception collection is deleted through
        /// the base batch helper and the map emptied, returning true. If that helper returns false,
        /// false is returned at once and the map is left as it was.
        /// </summary>
        public override bool DeleteAllRecords()
        {
            bool bSuccess = base.DeleteAllRecords();
            if (false == bSuccess)
            {
                try
                {
                    if (null != recurExceptionEntryCollection_)
                    {
                        if (false == BatchDeleteAllRecords(recurExceptionEntryCollection_))
                            return false;
                    }

                    if (null != eventRecurrenceExceptionMap_)
                    {
                        eventRecurrenceExceptionMap_.Clear();
                    }
                    bSuccess = true;
                }
                catch (Exception ex)
                {
                    AddGenericError("GoogleCalendarArchive.DeleteAllRecords", ex);
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// A null entry counts as deleted. Otherwise only the canceled status URI counts, so
        /// confirmed and other statuses are live.
        /// </summary>
        private bool IsDeleted(AtomEntry entry)
        {
            if (null == entry)
                return true;
            else
                return ((global::Google.GData.Calendar.EventEntry)entry).Status.Value == "http://schemas.google.com/g/2005#event.canceled";
        }

        /// <summary>
        /// An exception ID has an underscore somewhere after its first character. "abc" gives
        /// false, "abc_20080819T103000Z" true, "_abc" false and "_abc_20080819T103000Z" true.
        /// </summary>
        private bool IsExceptionRecord(AtomEntry entry)
        {
            if (null == entry)
                return false;

            string recordId = getId(entry);
            int pos = recordId.IndexOf('_');
            if (-1 == pos)
                return false;
            else if (0 == pos)
            {
                // Some google instances have underscore at beginning of record ID
                pos = recordId.IndexOf('_', 1);
                if (-1 == pos)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Prefixes the bare rule with DTSTART and DTEND lines taken from Times[0] and the calendar
        /// time zone, each line ending in CRLF. A start of 2008-08-19 10:00, an end of 11:00 and
        /// the rule "FREQ=WEEKLY" give "DTSTART;TZID=tz:20080819T100000",
        /// "DTEND;TZID=tz:20080819T110000" and "RRULE:FREQ=WEEKLY". Times[0] must already hold the
        /// final start and end, so the date and time fields have to be set before the recurrence
        /// string.
        /// </summary>
        private void WrapRecurrenceString(ref string strRecurrence)
        {
            // Wrap the recurrence string with the extra data that makes it google compatible
            DateTime dtStart = ((EventEntry)EditEntry).Times[0].StartTime;
            string strStart = dtStart.ToString("yyyyMMddTHHmmss");

            DateTime dtEnd = ((EventEntry)EditEntry).Times[0].EndTime;
            string strEnd = dtEnd.ToString("yyyyMMddTHHmmss");

            String sEscapedRecText = "DTSTART;TZID=";
            sEscapedRecText += calendarTimeZone_; // Time zone
            sEscapedRecText += ":";
            sEscapedRecText += strStart;
            sEscapedRecText += "\r\n";
            sEscapedRecText += "DTEND;TZID=";
            sEscapedRecText += calendarTimeZone_;
            sEscapedRecText += ":";
            sEscapedRecText += strEnd;
            sEscapedRecText += "\r\n";
            sEscapedRecText += "RRULE:";
            sEscapedRecText += strRecurrence;
            sEscapedRecText += "\r\n";

            strRecurrence = sEscapedRecText;
        }

        /// <summary>
        /// Returns the recurrence block of the entry Entries is on, cut at "BEGIN:VTIMEZONE" so the
        /// time-zone definition is dropped. The DTSTART, DTEND and RRULE lines before it are
        /// returned as stored. A non-recurring entry gives "" and true; only an exception while
        /// reading gives false.
        /// </summary>
        public override bool GetRecurrenceString(out string strRecurrence)
        {
            bool bSuccess = false;
            strRecurrence = "";
            try
            {
                EventEntry baseEntry = (EventEntry)Entries.CurrentEntry;
                if (null != baseEntry.Recurrence && null != baseEntry.Recurrence.Value)
                {
                    strRecurrence = ((global::Google.GData.Calendar.EventEntry)Entries.CurrentEntry).Recurrence.Value;
                    // Chop off TIMEZONE info from recurrence String
                    int idx = strRecurrence.IndexOf("BEGIN:VTIMEZONE");
                    if (-1 != idx)
                        strRecurrence = strRecurrence.Substring(0, idx);
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                AddGenericError("GoogleCalendarArchive.GetRecurrenceString", ex);
            }
            return bSuccess;
        }

        /// <summary>
        /// The wrapped block replaces any existing recurrence value of EditEntry, and a Recurrence
        /// element is created when the entry has none.
        /// </summary>
        public override bool SetRecurrenceString(string strRecurrence)
        {
            bool bSuccess = false;
            try
            {
                WrapRecurrenceString(ref strRecurrence);
                if (null == ((EventEntry)EditEntry).Recurrence)
                {
                    ((EventEntry)EditEntry).Recurrence = new global::Google.GData.Extensions.Recurrence();
                }
                ((EventEntry)EditEntry).Recurrence.Value = strRecurrence; 
                bSuccess = true;
            }
            catch (Exception ex)
            {
                AddGenericError("GoogleCalendarArchive.SetRecurrenceString", ex);
            }

            return bSuccess;
        }

        /// <summary>
        /// Builds an empty event whose OriginalEvent points at the base event by ID and self URI,
        /// with the original start set to dtInstanceOrig. The passed When is modified and becomes
        /// OriginalStartTime, so each call needs a fresh When.
        /// </summary>
        private EventEntry CreateRecurringEventException(EventEntry baseEntry, When originalWhen, AtomUri originalUri, DateTime dtInstanceOrig, DateTime dtInstanceNew)
        {
            EventEntry entry = new EventEntry();
            OriginalEvent oe = new OriginalEvent();
            oe.IdOriginal = baseEntry.EventId;

            originalWhen.StartTime = dtInstanceOrig;
            oe.OriginalStartTime = originalWhen;
            oe.Href = originalUri.Content;

            entry.OriginalEvent = oe;

            return entry;
        }

        /// <summary>
        /// Saves the base record with bPreSavingBaseRecord set, which makes UpdateRecord skip
        /// all-day detection. It then restores m_bAddingRecord to its value before the save, so the
        /// exception steps that follow see the same add or update mode.
        /// </summary>
        public override bool BeginAddRecurringException()
        {
            bool bSuccess = false;
            bool bAddingRecord = m_bAddingRecord;
            string recordId = "";
            string modifiedInfo;
            if (UpdateRecord(ref recordId, out modifiedInfo, true))
                bSuccess = true;
            m_bAddingRecord = bAddingRecord;
            return bSuccess;
        }

        /// <summary>
        /// Must follow BeginAddRecurringException with Entries on the base event. The current entry
        /// becomes BaseEntry, EditEntry is replaced by a new exception entry, and the flag picks
        /// canceled or confirmed status.
        /// </summary>
        public override bool AddRecurringRecordException(DateTime dtExceptionDateOrig, DateTime dtExceptionDateNew, bool bDeletedException)
        {
            bool bAddingRecord = m_bAddingRecord;
            When when = new When();
            BaseEntry = Entries.CurrentEntry;
            AtomUri baseEntryUri = ((global::Google.GData.Client.AtomEntry)BaseEntry).SelfUri;
            EditEntry = CreateRecurringEventException((EventEntry)BaseEntry, when, baseEntryUri, dtExceptionDateOrig, dtExceptionDateNew);
            if (null != EditEntry)
            {
                // A freshly built entry may lack a status element, so one is created before its
                // value is set.
                if (null == ((EventEntry)EditEntry).Status)
                {
                    ((EventEntry)EditEntry).Status = new global::Google.GData.Calendar.EventEntry.EventStatus();
                }

                TimeSpan originalTimeOfDay;
                if (bDeletedException)
                {
                    ((EventEntry)EditEntry).Status.Value = "http://schemas.google.com/g/2005#event.canceled";
                }
                else
                {
                    ((EventEntry)EditEntry).Status.Value = "http://schemas.google.com/g/2005#event.confirmed";
                    // For a kept occurrence, the base DTSTART time of day is added to the original
                    // date. Example: a dtExceptionDateOrig of 2008-08-26 00:00 and DTSTART
                    // 20080819T100000 give an original start of 2008-08-26 10:00. A non-repeating
                    // base gives MinValue, whose time of day is zero, so the date stays unchanged.
                    // Canceled occurrences keep dtExceptionDateOrig as given.
                    originalTimeOfDay = GetRecurrenceStartDate().TimeOfDay;
                    ((EventEntry)EditEntry).OriginalEvent.OriginalStartTime.StartTime = ((EventEntry)EditEntry).OriginalEvent.OriginalStartTime.StartTime + originalTimeOfDay;
                }
            }
            m_bAddingRecord = bAddingRecord;
            return (null != EditEntry);
        }

        /// <summary>
        /// Sends the built exception with InsertExceptionRecord. Success or not, it then points
        /// EditEntry back at the base event found by BaseEntry's ID, so later edits apply to the
        /// series again.
        /// </summary>
        public override bool EndAddRecurringRecordException()
        {
            bool bSuccess = false;
            bool bAddingRecord = m_bAddingRecord;
            string recordId, modifiedInfo;
            if (InsertExceptionRecord(out recordId, out modifiedInfo, bAddingRecord))
            {
                bSuccess = true;
            }
            EditEntry = Entries.MoveToEntry(getId(BaseEntry));
            m_bAddingRecord = bAddingRecord;
            return bSuccess;
        }

        /// <summary>
        /// Connects with the stored credentials and lists the user's own calendars as data sources.
        /// An empty user name sets a sync error and returns null before any query.
        /// </summary>
        protected override List<DataSource> GetDataSources()
        {
            List<DataSource> sources = null;

            // Create a query object:
            // Also, see http://code.google.com/apis/calendar/data/1.0/developers_guide_dotnet.html
            string calenderAPIName = "YOUR_APPLICATION_NAME";
            string calenderOwnCalendar = "http://www.google.com/calendar/feeds/default/owncalendars/full";
            GoogleService = new CalendarService(calenderAPIName);
            if (m_username.Length > 0)
            {
                GoogleService.setUserCredentials(m_username, m_password);
            }
            else
            {
                ErrorHandler.SetSyncError(23310, "Username is not correct.", "GoogleCalendarArchive.cs", 1096, Trace.Level.Error);
                return sources;
            }

            string uri = calenderOwnCalendar;
            var query = new CalendarQuery();
            query.Uri = new System.Uri(uri);
            CalendarFeed calFeed = null;
            // The first query is tried up to cnst_max_query_tries times, with no delay between
            // tries. Only the last failure is logged, and it turns into a null result.
            for (int iTry = 1; iTry <= cnst_max_query_tries; iTry++)
            {
                try
                {
                    calFeed = ((CalendarService)GoogleService).Query(query);
                    break;
                }
                catch (Exception e)
                {
                    if (iTry >= cnst_max_query_tries)
                    {
                        AddGenericError("GoogleCalendarArchive.GetDataSources", e);
                        string message = "CalendarQuery failed after maximum trials."; 
                        ErrorHandler.SetSyncError(23311, message, "GoogleCalendarArchive.cs", 1123, Trace.Level.Error);
                        return null;
                    }
                }
            }

            // Pages through the feed via NextChunk, adding one CalendarDataSource per calendar
            // entry with its ID URI, title and the entry itself. A first page with no entries
            // leaves the result null. Queries for later pages are not retried, so their exceptions
            // go to the caller.
            while (calFeed != null && calFeed.Entries.Count > 0)
            {
                if (sources == null)
                    sources = new List<DataSource>();
                foreach (CalendarEntry entry in calFeed.Entries)
                {
                    sources.Add(new CalendarDataSource(entry.Id.Uri.Content, entry.Title.Text, entry));
                }

                if (calFeed.NextChunk != null)
                {
                    query.Uri = new System.Uri(calFeed.NextChunk);
                    calFeed = ((CalendarService)GoogleService).Query(query);
                }
                else
                    calFeed = null;
            }

            return sources;
        }

        protected override List<FieldInfo> GetFields()
        {
            // Declares eleven fields in display order 1 to 11, each with a localized name from
            // CalendarStrings. These IDs are the keys that the Set*Field, Get*Field and
            // GetFieldDataMap methods compare against, so renaming an ID means renaming it in all
            // of them.
            List<FieldInfo> fields = new List<FieldInfo>();
            int order = 1;

            fields.Add(new FieldInfo(GetResourceString((uint)CalendarStrings.IDS_CALENDAR_WHAT), "What", FieldType.String,
                1073741844, order++));
            fields.Add(new FieldInfo(GetResourceString((uint)CalendarStrings.IDS_CALENDAR_START_DATE), "StartDate", FieldType.Date,
                1610612744, order++));
            fields.Add(new FieldInfo(GetResourceString((uint)CalendarStrings.IDS_CALENDAR_START_TIME), "StartTime", FieldType.Time,
                9, order++));
            fields.Add(new FieldInfo(GetResourceString((uint)CalendarStrings.IDS_CALENDAR_END_DATE), "EndDate", FieldType.Date,
                1073741835, order++));
            fields.Add(new FieldInfo(GetResourceString((uint)CalendarStrings.IDS_CALENDAR_END_TIME), "EndTime", FieldType.Time,
                12, order++));
            fields.Add(new FieldInfo(GetResourceString((uint)CalendarStrings.IDS_CALENDAR_REPEAT), "Repeat", FieldType.Bool,
                4, order++));
            fields.Add(new FieldInfo(GetResourceString((uint)CalendarStrings.IDS_CALENDAR_WHERE), "Where", FieldType.String,
                1073741925, order++));
            fields.Add(new FieldInfo(GetResourceString((uint)CalendarStrings.IDS_CALENDAR_DESCRIPTION), "Description", FieldType.String,
                1073741845, order++));
            fields.Add(new FieldInfo(GetResourceString((uint)CalendarStrings.IDS_CALENDAR_REMINDER), "Reminder", FieldType.Bool,
                3, order++));
            fields.Add(new FieldInfo(GetResourceString((uint)CalendarStrings.IDS_CALENDAR_REMINDER_DATE), "ReminderDate", FieldType.Date,
                5, order++));
            fields.Add(new FieldInfo(GetResourceString((uint)CalendarStrings.IDS_CALENDAR_REMINDER_TIME), "ReminderTime", FieldType.Time,
                6, order++));

            return fields;
        }

        /// <summary>
        /// Rebuilds fieldDataMap from one entry, with one FieldData per field in m_fields. The map
        /// is cleared first, so a failure partway, logged with the record ID and returned as false,
        /// leaves only the fields read before it. A null entry or map returns false with the map
        /// untouched.
        /// </summary>
        protected override bool GetFieldDataMap(AtomEntry entry, FieldDataMap fieldDataMap)
        {
            bool bSuccess = false;

            if (null != entry && null != fieldDataMap)
            {
                string recordId = getId(entry);
                EventEntry eventEntry = (EventEntry)entry;

                fieldDataMap.Clear();
                try
                {
                    // Recurrence dates are read through GetRecurrenceString from the entry Entries
                    // is on, and are MinValue when that entry does not repeat.
                    DateTime recurringEventStartDate = GetRecurrenceStartDate();
                    DateTime recurringEventEndDate = GetRecurrenceEndDate();

                    foreach (FieldInfo field in m_fields)
                    {
                        FieldData data = null;
                        if (FieldType.String == field.Type)
                        {
                            if ("What" == field.ID)
                                data = new FieldData(field, eventEntry.Title.Text);
                            else if ("Where" == field.ID)
                                data = new FieldData(field, eventEntry.Locations[0].ValueString);
                            else if ("Description" == field.ID)
                                data = new FieldData(field, eventEntry.Content.Content);
                        }
                        else if (FieldType.Date == field.Type)
                        {
                            if ("StartDate" == field.ID)
                            {
                                DateTime startDate = DateTime.MinValue;
                                if (null != eventEntry.Times && 0 < eventEntry.Times.Count)
                                {
                                    startDate = eventEntry.Times[0].StartTime.Date;
                                }
                                // For a repeating event, the DTSTART value, time of day included,
                                // replaces the date from Times[0]. UpdateRecord clears Times for
                                // new recurring events, so DTSTART may be the only source.
                                if (DateTime.MinValue != recurringEventStartDate)
                                {
                                    startDate = recurringEventStartDate;
                                }
                                data = new FieldData(field, startDate);
                            }
                            else if ("EndDate" == field.ID)
                            {
                                DateTime endDate = DateTime.MinValue;
                                if (null != eventEntry.Times && 0 < eventEntry.Times.Count)
                                {
                                    endDate = eventEntry.Times[0].EndTime.Date;
                                }
                                // Same rule for the end: DTEND of a repeating event replaces the
                                // date from Times[0].
                                if (DateTime.MinValue != recurringEventEndDate)
                                {
                                    endDate = recurringEventEndDate;
                                }
                                data = new FieldData(field, endDate);
                            }
                            else if ("ReminderDate" == field.ID)
                            {
                                // We need the event start time and the reminder's offset to calculate the dates.
                                DateTime dtReminderDate = DateTime.MinValue;
                                if (null != eventEntry.Reminders && eventEntry.Reminders.Count > 0)
                                {
                                    Reminder rm = eventEntry.Reminders[0];
                                    if (null != rm)
                                    {
                                        // An absolute reminder time is used as is. Otherwise the
                                        // offset is subtracted from the event start, with DTSTART
                                        // preferred for a repeating event. A start of 2008-08-19
                                        // 10:00 with Days 1, Hours 0, Minutes 30 gives 2008-08-18
                                        // 09:30, so ReminderDate is 2008-08-18 and ReminderTime
                                        // 09:30. With no reminder the value is MinValue.
                                        if (DateTime.MinValue != rm.AbsoluteTime)
                                        {
                                            dtReminderDate = rm.AbsoluteTime.Date;
                                        }
                                        else
                                        {
                                            TimeSpan tmSpanOffset = new TimeSpan(rm.Days, rm.Hours, rm.Minutes, 0);
                                            if (TimeSpan.MinValue != tmSpanOffset)
                                            {
                                                // EnsureEventTimesExist can add a blank When to the
                                                // entry being read, changing that entry as a side
                                                // effect.
                                                if (EnsureEventTimesExist(eventEntry))
                                                {
                                                    DateTime reminderDate = DateTime.MinValue;
                                                    if (null != eventEntry.Times && 0 < eventEntry.Times.Count)
                                                    {
                                                        reminderDate = eventEntry.Times[0].StartTime;
                                                    }
                                                    if (DateTime.MinValue != recurringEventStartDate)
                                                    {
                                                        reminderDate = recurringEventStartDate;
                                                    }
                                                    reminderDate -= tmSpanOffset;
                                                    dtReminderDate = reminderDate.Date;
                                                }
                                            }
                                        }
                                    }
                                }
                                data = new FieldData(field, dtReminderDate);
                            }

                        }
                        else if (FieldType.Time == field.Type)
                        {
                            if ("StartTime" == field.ID)
                            {
                                // For times, Times[0] is preferred and DTSTART is used only when
                                // Times is null or empty, the opposite priority of the date
                                // fields. With neither source the value stays TimeSpan.MinValue.
                                TimeSpan startTime = TimeSpan.MinValue;
                                // Don't compare DateTime.TimeOfDay to  DateTime.Min because of time zone variation.
                                if (null != eventEntry.Times && 0 < eventEntry.Times.Count)
                                {
                                    startTime = eventEntry.Times[0].StartTime.TimeOfDay;
                                }
                                else if (DateTime.MinValue != recurringEventStartDate)
                                {
                                    startTime = recurringEventStartDate.TimeOfDay;
                                }
                                data = new FieldData(field, startTime);
                            }
                            else if ("EndTime" == field.ID)
                            {
                                TimeSpan endTime = TimeSpan.MinValue;
                                if (null != eventEntry.Times && 0 < eventEntry.Times.Count)
                                {
                                    endTime = eventEntry.Times[0].EndTime.TimeOfDay;
                                }
                                else if (DateTime.MinValue != recurringEventEndDate)
                                {
                                    endTime = recurringEventEndDate.TimeOfDay;
                                }
                                data = new FieldData(field, endTime);
                            }
                            else if ("ReminderTime" == field.ID)
                            {
                                // Computed the same way as ReminderDate but keeps the time of day
                                // of the reminder moment, or TimeSpan.MinValue when there is no
                                // reminder.
                                TimeSpan reminderTime = TimeSpan.MinValue;
                                if (null != eventEntry.Reminders && eventEntry.Reminders.Count > 0)
                                {
                                    Reminder rm = eventEntry.Reminders[0];
                                    if (null != rm)
                                    {
                                        if (DateTime.MinValue != rm.AbsoluteTime)
                                        {
                                            reminderTime = rm.AbsoluteTime.TimeOfDay;
                                        }
                                        else
                                        {
                                            TimeSpan tmSpanOffset = new TimeSpan(rm.Days, rm.Hours, rm.Minutes, 0);
                                            if (TimeSpan.MinValue != tmSpanOffset)
                                            {
                                                if (EnsureEventTimesExist(eventEntry))
                                                {
                                                    DateTime reminderDate = DateTime.MinValue;
                                                    if (null != eventEntry.Times && 0 < eventEntry.Times.Count)
                                                    {
                                                        reminderDate = eventEntry.Times[0].StartTime;
                                                    }
                                                    if (DateTime.MinValue != recurringEventStartDate)
                                                    {
                                                        reminderDate = recurringEventStartDate;
                                                    }
                                                    reminderDate -= tmSpanOffset;
                                                    reminderTime = reminderDate.TimeOfDay;
                                                }
                                            }
                                        }
                                    }
                                }
                                data = new FieldData(field, reminderTime);
                            }

                        }
                        else if (FieldType.Bool == field.Type)
                        {
                            if ("Reminder" == field.ID)
                            {
                                // Reminder is true whenever at least one reminder exists, and
                                // Repeat whenever a Recurrence element exists, even an empty one.
                                data = new FieldData(field, (null != eventEntry.Reminders && eventEntry.Reminders.Count > 0));
                            }
                            else if ("Repeat" == field.ID)
                            {
                                data = new FieldData(field, (null != eventEntry.Recurrence));
                            }
                        }

                        // for every field type list all possible fields
                        if (null != data)
                            fieldDataMap.Add(field.ID, data);
                    }
                    bSuccess = true;
                }
                catch (Exception ex)
                {
                    Add1ParameterError("GoogleCalendarArchive.GetFieldDataMap", recordId, ex);
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Queries the selected calendar's event feed and sorts each entry. Exception instances go
        /// to recurExceptionEntryCollection_ and the exception map, canceled ordinary events are
        /// dropped, and the rest go to Entries. The exception map is replaced and the exception
        /// collection emptied on each load, while Entries is only added to here.
        /// </summary>
        protected override void LoadEntries(DataSource selectedDataSource)
        {
            CalendarEntry calendarEntry = ((CalendarDataSource)selectedDataSource).CalendarEntry;
            EventQuery query = new EventQuery();
            query.Uri = new System.Uri(selectedDataSource.GetURIString());
            // Saved for WrapRecurrenceString, which writes it into both TZID parameters.
            calendarTimeZone_ = calendarEntry.TimeZone;

            recurExceptionEntryCollection_.Clear();

            EventFeed calFeed = ((CalendarService)GoogleService).Query(query);
            eventRecurrenceExceptionMap_ = new EventRecurrenceExceptionMap();

            // Note that we are not doing the chunked next entry approach here, as Google requires we use
            // the next link, and it sends us an invalid next link sometimes (occassionally).  Testing
            // with a page of 50, and fetching one entry at a time, would die some of the time,
            // likely a timing/dodgy connection issue.  The query results are fully cached when we query here,
            // which is fine for now.
            // start at the beginning of the feed
            while (calFeed != null && calFeed.Entries.Count > 0)
            {
                foreach (EventEntry entry in calFeed.Entries)
                {
                    if (null != entry)
                    {
                        // Exception entries are kept whether canceled or not; their status is
                        // recorded in the EventRecurrenceException.
                        if (IsExceptionRecord(entry))
                        {
                            recurExceptionEntryCollection_.Add(entry);
                            EventRecurrenceException rer = new EventRecurrenceException(entry);
                            if (null != rer)
                                eventRecurrenceExceptionMap_.AddRecurrenceException(rer);
                        }
                        else if (false == IsDeleted(entry))
                        {
                            Entries.Add(entry);
                        }
                    }
                }

                // Each further page is fetched with a new query on the NextChunk link; an empty
                // page ends the loop even if a link follows.
                if (calFeed.NextChunk != null)
                {
                    query.Uri = new System.Uri(calFeed.NextChunk);
                    calFeed = ((CalendarService)GoogleService).Query(query);
                }
                else
                    calFeed = null;
            }
        }

        /// <summary>
        /// Starts a blank event for a new record and resets the buffered reminder state, as
        /// StartEditRecord does for existing records.
        /// </summary>
        protected override AtomEntry NewEntry()
        {
            EventEntry baseEntryAdd = new EventEntry();
            inboundReminderDate_ = DateTime.MinValue;
            reminderSet_ = false;
            return baseEntryAdd;
        }

        /// <summary>
        /// Resource IDs for the display names of the fields, looked up by GetResourceString in
        /// GetFields.
        /// </summary>
        protected enum CalendarStrings : int
        {
            IDS_CALENDAR_WHAT = 5100,
            IDS_CALENDAR_START_DATE = 5101,
            IDS_CALENDAR_START_TIME = 5102,
            IDS_CALENDAR_END_DATE = 5103,
            IDS_CALENDAR_END_TIME = 5104,
            IDS_CALENDAR_REPEAT = 5105,
            IDS_CALENDAR_WHERE = 5106,
            IDS_CALENDAR_DESCRIPTION = 5107,
            IDS_CALENDAR_REMINDER = 5108,
            IDS_CALENDAR_REMINDER_DATE = 5109,
            IDS_CALENDAR_REMINDER_TIME = 5110
        }
        /// <summary>
        /// Wraps one calendar from the calendar list feed. It keeps the CalendarEntry so that its
        /// time zone and feed link are available when the calendar is loaded or an exception is
        /// inserted.
        /// </summary>
        protected class CalendarDataSource : DataSource
        {
            private CalendarEntry calendarEntry;
            public CalendarEntry CalendarEntry
            {
                get { return calendarEntry; }
                set { calendarEntry = value; }
            }

            public CalendarDataSource(string id, string displayName, CalendarEntry calendarEntry)
                : base(id, displayName, true)
            {
                this.CalendarEntry = calendarEntry;
            }

            /// <summary>
            /// The first link of the calendar entry is taken by LoadEntries as the event feed URI.
            /// </summary>
            public override string GetURIString()
            {
                return ((AtomEntry)calendarEntry).Links[0].AbsoluteUri;
            }
        }
        /// <summary>
        /// Mod marks an occurrence changed on the server, Del one canceled there.
        /// </summary>
        public enum EventExceptionStatus
        {
            eventExceptionStatusMod,
            eventExceptionStatusDel
        };
    }
}
