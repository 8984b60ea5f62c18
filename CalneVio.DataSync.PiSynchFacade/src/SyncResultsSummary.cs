/*
 * Reads a sync-results XML file into per-category counts of added, updated, deleted and skipped
 * records, plus details for each reported record. LoadSyncResults opens the file for exclusive
 * reading and retries while it is locked, then LoadSyncResultsInternal walks each PIMSync element
 * in three steps. LoadSyncResultCategory checks the category type and both datasources, and
 * updates a flag saying which ordinal is the gallavia end. LoadSyncDetails uses that flag to put
 * each datasource's counts on the device or desktop side. LoadErrors then collects the per-record
 * details. A category that returns null is skipped, while structural errors throw and end the
 * whole load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torrora.Common.Filesystem;
using System.IO;
using System.Threading;
using Torrora.Common.Utilities;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// Holds one SyncResultsCategory for each PIMSync element that loaded; an empty list means none
    /// did.
    /// </summary>
    public class SyncResultsSummary
    {
        public List<SyncResultsCategory> Categories { get; set; }

        public SyncResultsSummary()
        {
            Categories = new List<SyncResultsCategory>();
        }
    }

    /// <summary>
    /// Counts are split by side: the Device fields receive the datasource that matches the gallavia
    /// end, and the Desktop fields receive the other one.
    /// </summary>
    public class SyncResultsCategory
    {
        public PiCategory Category { get; private set; }

        /// <summary>
        /// Sums the skips on both sides; for example, 2 skipped on device and 1 on desktop gives 3.
        /// </summary>
        public int NumSkipped { get { return NumSkippedDesktop + NumSkippedDevice; } }
        /// <summary>
        /// Counts only adds, deletes and updates on both sides, leaving out skips and conflicts;
        /// for example, 2 adds, 1 delete and 3 updates give 6 whatever NumSkipped is.
        /// </summary>
        public int NumTotal { get { return NumAddedDesktop + NumAddedDevice + NumDeletedDesktop + NumDeletedDevice + NumUpdatedDesktop + NumUpdatedDevice; } }

        public int NumAddedDevice { get; set; }
        public int NumDeletedDevice { get; set; }
        public int NumUpdatedDevice { get; set; }
        public int NumSkippedDevice { get; set; }

        public int NumAddedDesktop { get; set; }
        public int NumDeletedDesktop { get; set; }
        public int NumUpdatedDesktop { get; set; }
        public int NumSkippedDesktop { get; set; }

        /// <summary>
        /// Set from ConflictedRecords only when the category has SummaryPostSyncOperations;
        /// otherwise it stays 0.
        /// </summary>
        public int NumConflictedRecords { get; set; }

        /// <summary>
        /// Gets one entry per DownloadSyncRecord under the category's first RecordUpdates element.
        /// </summary>
        public List<SynchResultsDetailRecord> Details { get; set; }

        public SyncResultsCategory(PiCategory category)
        {
            Category = category;
            Details = new List<SynchResultsDetailRecord>();
        }
    }

    /// <summary>
    /// RecordSkipReason and RecordSkipSolution stay null unless the record's error code is one of
    /// the two values LoadErrors recognizes.
    /// </summary>
    public class SynchResultsDetailRecord
    {
        public string RecordFriendlyName { get; set; }
        /// <summary>
        /// Keyed by field name, or by field id when the name is blank.
        /// </summary>
        public Dictionary<string, string> FieldNameAndValue { get; set; }
        public Endpoint Location { get; set; }
        public string RecordSkipReason { get; set; }
        public string RecordSkipSolution { get; set; }
    }

    public static class SyncSummaryUtil
    {
        /// <summary>
        /// Returns the attribute text, or logs a warning and returns defaultValue (null unless
        /// given) when the attribute is absent; callers treat null as missing.
        /// </summary>
        private static string GetAttribute(XElement el, string attrName, string defaultValue = null)
        {
            var xatt = el.Attribute(attrName);
            if (xatt == null)
            {
                LogService.Logger.WarnFormat("SyncSummaryUtil.LoadSummaryInternal -- No attribute '{0}' set on '{1}' element", attrName, el.Name);
                return defaultValue;
            }
            return (string)xatt;
        }

        /// <summary>
        /// The ref flag is set to false once a "second" datasource has translator name
        /// "gallavia", and is never set back to true, so it carries over to later categories.
        /// </summary>
        private static SyncResultsCategory LoadSyncResultCategory(XElement elCategory, ref bool gallaviaIsFirst)
        {
            // A missing type attribute drops only this category rather than failing the load.
            var typeValue = GetAttribute(elCategory, "type");
            if (typeValue == null)
            {
                return null;
            }

            // A null result means the type string maps to no known PiCategory, so the category is
            // skipped.
            var iac = PiCategoryHelper.GetPiCategoryFromiAnywhereString(typeValue);
            if (iac == null)
            {
                LogService.Logger.WarnFormat("SyncSummaryUtil.LoadSummaryInternal -- Unknown/Unexpected sync type '{0}'", elCategory.Attribute("type"));
                return null;
            }

            // Built before the datasources are checked, but returned only if both ends pass.
            var resultsCategory = new SyncResultsCategory(iac.Value);

            Endpoint? first = default(Endpoint?);
            Endpoint? second = default(Endpoint?);

            // we can't trust the ORDER of the datasources, so we stick whichever end we think is the first in
            // "first" regardless of the actual ordinal string
            foreach (var datasource in elCategory.Elements("Datasource"))
            {
                var ordinal = GetAttribute(datasource, "ordinal");
                var translatorid = GetAttribute(datasource, "translatorid");
                // An unrecognized translatorid aborts the whole load with an ArgumentException
                // instead of skipping the category.
                var endpoint = EndpointManager.GetEndpointFromId(translatorid);
                if (endpoint == default(Endpoint?))
                {
                   throw new ArgumentException(string.Format("The translatorid value [{0}] was not discernible", translatorid));
                }

                var translatorName = GetAttribute(datasource, "translatorname");

                // The ordinal and translator-name comparisons here ignore case, so "FIRST" and
                // "first" both match.
                if (string.Compare(ordinal, "first", true) == 0)
                {
                    first = endpoint;
                }
                else if (string.Compare(ordinal, "second", true) == 0)
                {
                    second = endpoint;
                    // Only the second datasource's translator name is looked at; a first
                    // datasource named gallavia leaves the flag unchanged.
                    if (string.Compare(translatorName, "gallavia", true) == 0)

                    {
                        gallaviaIsFirst = false;
                    }
                }
                else
                {
                    // An unexpected ordinal drops the category even when its other datasources
                    // were valid.
                    LogService.Logger.Warn("SyncSummaryUtil.LoadSummaryInternal -- Unexpected 'ordinal' set on Datasource element");
                    return null;
                }
            }

            // Both ordinals must appear; a category with only one side throws and ends the load.
            if (first == null || second == null)
            {
                throw new ArgumentException("Did not find all the endpoint information");
            }

            return resultsCategory;
        }

        /// <summary>
        /// gallaviaIsFirst holds the value left after this category's own datasources were read.
        /// </summary>
        private static void LoadSyncDetails(XElement elCategory, SyncResultsCategory resultsCategory, bool gallaviaIsFirst)
        {
            var syncDetails = elCategory.Element("SyncDetails");
            if (syncDetails == null)
            {
                return;
            }

            // Without SummaryPostSyncOperations no counts are set, not even NumConflictedRecords.
            var summaryPostSyncOperations = syncDetails.Element("SummaryPostSyncOperations");

            if (summaryPostSyncOperations == null)
            {
                return;
            }

            foreach (var datasource in summaryPostSyncOperations.Elements("Datasource"))
            {
                var ordinal = GetAttribute(datasource, "ordinal");

                // Each of the four count elements must be present with integer text; a missing
                // element or a non-numeric value throws out of the whole load.
                var numAdded = int.Parse(datasource.Element("Added").Value);
                var numUpdated = int.Parse(datasource.Element("Updated").Value);
                var numDeleted = int.Parse(datasource.Element("Deleted").Value);
                var numSkipped = int.Parse(datasource.Element("Skipped").Value);

                // A datasource is the device side when its ordinal matches where the gallavia
                // end sits; any ordinal not exactly "first" counts as second. Example:
                // gallaviaIsFirst false and ordinal "second" fills the device counts.
                if (ordinal == "first" && gallaviaIsFirst == true
                    || ordinal != "first" && gallaviaIsFirst == false)
                {
                    // If two datasources map to the same side, the later one overwrites the
                    // earlier counts.
                    resultsCategory.NumAddedDevice = numAdded;
                    resultsCategory.NumUpdatedDevice = numUpdated;
                    resultsCategory.NumDeletedDevice = numDeleted;
                    resultsCategory.NumSkippedDevice = numSkipped;
                }
                else
                {
                    resultsCategory.NumAddedDesktop = numAdded;
                    resultsCategory.NumUpdatedDesktop = numUpdated;
                    resultsCategory.NumDeletedDesktop = numDeleted;
                    resultsCategory.NumSkippedDesktop = numSkipped;
                }
            }

            // ConflictedRecords is required whenever SummaryPostSyncOperations exists.
            resultsCategory.NumConflictedRecords = int.Parse(syncDetails.Element("ConflictedRecords").Value);
        }

        private static void LoadErrors(XElement elCategory, SyncResultsCategory resultsCategory)
        {
            // Only the first RecordUpdates element across all SyncDetails children is read.
            var recordUpdates = elCategory.Elements("SyncDetails").Elements("RecordUpdates");
            var recordUpdate = recordUpdates.FirstOrDefault();
            if (recordUpdate == null)
            {
                return;
            }

            foreach (var datasource in recordUpdate.Elements("Datasource"))
            {
                var translatorid = GetAttribute(datasource, "translatorid");
                // Every record under this datasource gets the same endpoint as its Location.
                var availableEndpoint = EndpointManager.GetEndpointFromId(translatorid);

                foreach (var record in datasource.Elements("DownloadSyncRecord"))
                {
                    var resultsDetailRecord = new SynchResultsDetailRecord();
                    resultsDetailRecord.Location = availableEndpoint.Value;

                    var errorCode = record.Elements("ErrorCode").FirstOrDefault();
                    if (errorCode != null)
                    {
                        int parsedErrorCode = 0;
                        // The error code text is trimmed before parsing; unparsable text or any
                        // other code leaves reason and solution null.
                        string errorCodeValue = (errorCode.Value ?? "").Trim();
                        if (int.TryParse(errorCodeValue, out parsedErrorCode))
                        {
                            // The two codes are checked independently, and each maps to its own
                            // pair of localized resource strings.
                            if (parsedErrorCode == 21002)
                            {
                                resultsDetailRecord.RecordSkipReason = Resources.Language.AddLastNameCompanyNameDescription;
                                resultsDetailRecord.RecordSkipSolution = Resources.Language.AddLastNameCompanyName;
                            }

                            if (parsedErrorCode == 18021)
                            {
                                resultsDetailRecord.RecordSkipReason = Resources.Language.AddNameCompanyNameDescription;
                                resultsDetailRecord.RecordSkipSolution = Resources.Language.AddNameCompanyName;
                            }
                        }
                    }

                    // The friendly name is built from the non-blank field values, in document
                    // order.
                    var description = "";
                    foreach (var fieldValue in record.Elements("Data").Elements("FieldValue"))
                    {
                        var fieldInnerText = GetAttribute(fieldValue, "fieldvalue");
                        if (!string.IsNullOrWhiteSpace(fieldInnerText))
                        {
                            // Splits on the characters in Constants.WhiteSpaceCharacters, drops
                            // the empty pieces and joins with single spaces, so each run of those
                            // characters becomes one space.
                            fieldInnerText = string.Join(" ", fieldInnerText.Split(Constants.WhiteSpaceCharacters, StringSplitOptions.RemoveEmptyEntries)).Trim();
                            if (!string.IsNullOrEmpty(fieldInnerText))
                            {
                                // The first value starts the name; each later one is combined
                                // through the Csv resource format, with the name so far as
                                // argument 0 and the new value as argument 1.
                                description = (string.IsNullOrEmpty(description))
                                    ? fieldInnerText
                                    : string.Format(Resources.Language.Csv, description, fieldInnerText);
                            }
                        }
                    }
                    resultsDetailRecord.RecordFriendlyName = description;
                    resultsDetailRecord.FieldNameAndValue = new Dictionary<string, string>();
                    // A second pass over the same fields, in which values are trimmed but keep
                    // their inner whitespace, unlike the friendly name.
                    foreach (var fieldValue in record.Elements("Data").Elements("FieldValue"))
                    {
                        // Missing attributes become empty strings, so a field with neither a name
                        // nor an id is stored under the empty key.
                        var fieldvalue = (GetAttribute(fieldValue, "fieldvalue") ?? string.Empty).Trim();
                        var fieldname = (GetAttribute(fieldValue, "fieldname") ?? string.Empty).Trim();
                        var fieldGUID = (GetAttribute(fieldValue, "fieldid") ?? String.Empty).Trim();

                        // The key is the field id only when the field name is blank; otherwise the
                        // field name is used. Repeated keys keep the last value.
                        resultsDetailRecord.FieldNameAndValue[(string.IsNullOrWhiteSpace(fieldname)) ? fieldGUID : fieldname] = fieldvalue;
                    }

                    resultsCategory.Details.Add(resultsDetailRecord);
                }
            }
        }

        /// <summary>
        /// Parses the whole stream as XML; malformed XML throws an XmlException, which the retry
        /// loop in LoadSyncResults does not catch.
        /// </summary>
        private static SyncResultsSummary LoadSyncResultsInternal(System.IO.FileStream f)
        {
            var newSummary = new SyncResultsSummary();

            var doc = XDocument.Load(f);
            if (doc == null || doc.Root == null)
            {
                return newSummary;
            }

            // Shared across all categories, so once one category finds gallavia second, every
            // later category uses that mapping too.
            bool gallaviaIsFirst = true;
            foreach (var elCategory in doc.Root.Elements("PIMSync"))
            {
                // Null means the category was skipped; structural problems throw instead.
                var resultsCategory = LoadSyncResultCategory(elCategory, ref gallaviaIsFirst);
                if (resultsCategory == null)
                {
                    continue;
                }

                LoadSyncDetails(elCategory, resultsCategory, gallaviaIsFirst);

                // Runs even when LoadSyncDetails returned early, so a category can have details
                // with zero counts.
                LoadErrors(elCategory, resultsCategory);

                newSummary.Categories.Add(resultsCategory);
            }

            return newSummary;
        }

        /// <summary>
        /// Returns null when the file is missing or stays locked through every attempt, and
        /// otherwise returns the parsed summary. In the worst case there are 100 attempts, each
        /// spending about 100 ms in GetStream plus a 100 ms sleep, which comes to roughly 20
        /// seconds.
        /// </summary>
        public static SyncResultsSummary LoadSyncResults(FilePath path)
        {
            if (!((FullPath)path).Exists)
            {
                return null;
            }

            int retryCount = 100;
            // The post-decrement test runs the body exactly 100 times, for retryCount 100 down to
            // 1.
            while (retryCount-- > 0)
            {
                try
                {
                    using (var f = GetStream(FileAccess.Read, ((FullPath)path).OriginalPath))
                    {
                        var summary = LoadSyncResultsInternal(f);
                        f.Close();

                        return summary;
                    }
                }
                catch (IOException e)
                {
                    // Other IO failures propagate; for example, a file deleted after the Exists
                    // check gives HRESULT 0x80070002, which masks to 2 rather than 32 or 33.
                    if (!IsFileLocked(e))
                    {
                        throw;
                    }

                    Thread.Sleep(100);
                }
                catch (NotSupportedException)
                {   // Keep retrying, shouldn't encounter this specific exception
                    // Treated like a lock: the loop waits and counts another attempt.
                    Thread.Sleep(100);
                }
            }

            return null;
        }

        /// <summary>
        /// FileShare.None makes the open fail with a sharing violation while any other handle is
        /// open on the file, and it blocks other opens while this stream is held.
        /// </summary>
        private static FileStream GetStream(FileAccess fileAccess, string fileName)
        {
            var wait = 0;
            while (true)
            {
                try
                {
                    return File.Open(fileName, System.IO.FileMode.Open, fileAccess, FileShare.None);
                }
                catch (IOException e)
                {
                    if (!IsFileLocked(e))
                        throw;

                    // After 11 lock failures, about 100 ms in total, this gives up and rethrows
                    // the lock exception, which the outer retry loop catches and retries.
                    if (++wait > 10)
                    {
                        throw;
                    }

                    // This short pause separates the quick inner retries, while the outer loop in
                    // LoadSyncResults waits longer between its own attempts.
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Keeps the low 16 bits of the HRESULT, which hold the Win32 error code; for example,
        /// 0x80070020 masks to 0x20, which is 32.
        /// </summary>
        private static bool IsFileLocked(IOException exception)
        {
            //Hresults 32 and 33 occur in sharing violation cases (when sharing argument provided by stream,
            //-is not honored...
            var errorCode = System.Runtime.InteropServices.Marshal.GetHRForException(exception) & ((1 << 16) - 1);
            return errorCode == 32 || errorCode == 33;
        }
    }
}
