/*
 * Converts task and calendar enumerations into fixed English display names through three parallel
 * map classes, manages per-OEM user folders and mapping-file lookup, and wraps an engine error
 * record for inspection. Each map class builds all its dictionaries in the constructor. A name
 * lookup rebuilds its own map if that map is still null, while the map getters return the stored
 * dictionary as it is. EngineRegistration builds every default path from the application-data
 * folder and its OEM id, so CreateUserFolder must run before CopyDataToUserFolder for the same
 * folder. ErrorWarning reads its fields from the engine once, at construction, but reads and
 * writes the error action through the engine on every access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Globalization;
using NorriRix;
using iAnywhere.SyncApi.SyncActions;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Enumerations and English name tables for task and calendar fields. The constructor fills the
    /// tables, and each Name lookup refills its own table if it is still null.
    /// </summary>
    public class GallaViaEnum
    {
        /// <summary>
        /// Only two importance levels here, so Low is 0 and High is 1. NormalizedEnum puts Normal
        /// at 1, so casting an int from this type to that one turns High into Normal.
        /// </summary>
        public enum eCalendarImportance { eCalendarImportance_Low, eCalendarImportance_High};
        public enum eCalendarAvailablity { eCalendarAvailablity_Free, eCalendarAvailablity_Tenative, eCalendarAvailablity_Busy, eCalendarAvailablity_OutOfOffice };
        /// <summary>
        /// Values run from 0 to 4 in declaration order, unlike NormalizedEnum.eTaskCompletion,
        /// whose members are spaced two apart.
        /// </summary>
        public enum eTaskCompletion { eTaskCompletion_NotStarted, eTaskCompletion_InProgess, eTaskCompletion_Completed, eTaskCompletion_Waiting, eTaskCompletion_Deferred };
        public enum eTaskPriority { eTaskPriority_Low, eTaskPriority_Normal, eTaskPriority_High };

        /// <summary>
        /// Each table stays null if the constructor's culture check throws, until the matching Name
        /// method builds it.
        /// </summary>
        private Dictionary<eTaskCompletion, string> _taskCompletion = null;
        private Dictionary<eTaskPriority, string> _taskPriority = null;

        /// <summary>
        /// The calendar tables are built only by the constructor, since no Name method here
        /// rebuilds them.
        /// </summary>
        private Dictionary<eCalendarImportance, string> _calendarImportance = null;
        private Dictionary<eCalendarAvailablity, string> _calendarAvailability = null;

        /// <summary>
        /// The names are plain constants and do not change with the culture passed to the
        /// constructor.
        /// </summary>
        public const string BB_TASK_PRIORITY_HIGH = "High";
        public const string BB_TASK_PRIORITY_NORMAL = "Normal";
        public const string BB_TASK_PRIORITY_LOW = "Low";

        public const string BB_TASK_COMPLETION_INPROGRESS = "In Progress";
        public const string BB_TASK_COMPLETION_NOTSTARTED = "Not Started";
        public const string BB_TASK_COMPLETION_WAITING = "Waiting";
        public const string BB_TASK_COMPLETION_COMPLETED = "Completed";
        public const string BB_TASK_COMPLETION_DEFERRED = "Deferred";

        public const string BB_CALENDAR_IMPORTANCE_HIGH = "High";
        public const string BB_CALENDAR_IMPORTANCE_LOW = "Low";

        public const string BB_CALENDAR_AVAILABILITY_FREE = "Free";
        public const string BB_CALENDAR_AVAILABILITY_TENT = "Tentative";
        public const string BB_CALENDAR_AVAILABILITY_BUSY = "Busy";
        public const string BB_CALENDAR_AVAILABILITY_OO = "Out of Office";

        // prepare the dictionary for all these enumerations
        public GallaViaEnum(string culture)
        {
            // A null culture throws NullReferenceException here, before the try. An empty one
            // falls back to "en".
            if (culture.Length == 0)
                culture = "en";
            try
            {
                // The culture object is used only as a check. If its constructor throws
                // ArgumentException, none of the Setup calls after it run, and every table stays
                // null.
                CultureInfo ci = new CultureInfo(culture,false);
                SetupTaskPriorityMap();
                SetupTaskCompletionMap();
                SetupCalendarImportanceMap();
                SetupCalendarAvailabilityMap();
            }
            catch (ArgumentException)
            {
            }

        }

        /// <summary>
        /// Always creates a new dictionary, so a second call replaces the table rather than
        /// throwing on duplicate Add keys. It returns the same instance it stores.
        /// </summary>
        private Dictionary<eTaskPriority, string> SetupTaskPriorityMap()
        {
            _taskPriority = new Dictionary<eTaskPriority, string>();
            _taskPriority.Add(eTaskPriority.eTaskPriority_Low, BB_TASK_PRIORITY_LOW);
            _taskPriority.Add(eTaskPriority.eTaskPriority_Normal, BB_TASK_PRIORITY_NORMAL);
            _taskPriority.Add(eTaskPriority.eTaskPriority_High, BB_TASK_PRIORITY_HIGH);
            return _taskPriority;
        }
        /// <summary>
        /// Returns the English name, building the table first if needed. It returns null for an int
        /// cast to a value outside the enum, such as (eTaskPriority)5.
        /// </summary>
        public string GetTaskPriorityName(eTaskPriority priorityKey)
        {
            if (_taskPriority == null)
                SetupTaskPriorityMap();

            // ContainsKey guards the indexer, which would throw KeyNotFoundException on a missing
            // key.
            if (_taskPriority.ContainsKey(priorityKey))
                return _taskPriority[priorityKey];
            else
                return null;
        }
        /// <summary>
        /// Returns the stored dictionary itself, not a copy, and never builds it, so the result is
        /// null when the constructor's setup failed. Changes made through it show up in later
        /// GetTaskPriorityName calls.
        /// </summary>
        public Dictionary<eTaskPriority, string> GetTaskPriorityMap()
        {
            return _taskPriority;
        }

        private Dictionary<eTaskCompletion, string> SetupTaskCompletionMap()
        {
            // The five entries cover every member of eTaskCompletion, so only out-of-range casts
            // miss.
            _taskCompletion = new Dictionary<eTaskCompletion, string>();
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_NotStarted, BB_TASK_COMPLETION_NOTSTARTED);
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_InProgess, BB_TASK_COMPLETION_INPROGRESS);
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_Completed, BB_TASK_COMPLETION_COMPLETED);
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_Waiting, BB_TASK_COMPLETION_WAITING);
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_Deferred, BB_TASK_COMPLETION_DEFERRED);
            return _taskCompletion;
        }

        /// <summary>
        /// Uses the same scheme as GetTaskPriorityName: build lazily, then return null for any
        /// value that is not one of the five mapped members.
        /// </summary>
        public string GetTaskCompletionName(eTaskCompletion CompletionKey)
        {
            if (_taskCompletion == null)
                SetupTaskCompletionMap();

            if (_taskCompletion.ContainsKey(CompletionKey))
                return _taskCompletion[CompletionKey];
            else
                return null;
        }

        /// <summary>
        /// Returns null if the constructor's setup failed and GetTaskCompletionName has not yet
        /// been called.
        /// </summary>
        public Dictionary<eTaskCompletion, string> GetTaskCompletionMap()
        {
            return _taskCompletion;
        }

        private Dictionary<eCalendarImportance, string> SetupCalendarImportanceMap()
        {
            _calendarImportance = new Dictionary<eCalendarImportance, string>();
            _calendarImportance.Add(eCalendarImportance.eCalendarImportance_Low, BB_CALENDAR_IMPORTANCE_LOW);
            _calendarImportance.Add(eCalendarImportance.eCalendarImportance_High, BB_CALENDAR_IMPORTANCE_HIGH);
            return _calendarImportance;
        }
        /// <summary>
        /// The constructor is the only place this table is built, so the result stays null if setup
        /// failed there.
        /// </summary>
        public Dictionary< eCalendarImportance, string> GetCalendarImportancesMap()
        {
             return _calendarImportance;
        }

        private Dictionary<eCalendarAvailablity, string> SetupCalendarAvailabilityMap()
        {
            _calendarAvailability = new Dictionary<eCalendarAvailablity, string>();
            _calendarAvailability.Add(eCalendarAvailablity.eCalendarAvailablity_Free, BB_CALENDAR_AVAILABILITY_FREE);
            _calendarAvailability.Add(eCalendarAvailablity.eCalendarAvailablity_Tenative, BB_CALENDAR_AVAILABILITY_TENT);
            _calendarAvailability.Add(eCalendarAvailablity.eCalendarAvailablity_Busy, BB_CALENDAR_AVAILABILITY_BUSY);
            _calendarAvailability.Add(eCalendarAvailablity.eCalendarAvailablity_OutOfOffice, BB_CALENDAR_AVAILABILITY_OO);
            return _calendarAvailability;
        }
        /// <summary>
        /// Built only by the constructor, so this is null when the culture check threw.
        /// </summary>
        public Dictionary<eCalendarAvailablity, string> GetCalendarAvailablityMap()
        {
            return _calendarAvailability;
        }
    }

    /// <summary>
    /// A second set of tables with the same scheme, adding task response names and a Normal
    /// importance level between Low and High.
    /// </summary>
    public class NormalizedEnum
    {
        public enum eCalendarImportance { eCalendarImportance_Low, eCalendarImportance_Normal, eCalendarImportance_High };
        public enum eCalendarAvailablity { eCalendarAvailablity_Free, eCalendarAvailablity_Tenative, eCalendarAvailablity_Busy, eCalendarAvailablity_OutOfOffice };
        /// <summary>
        /// Members are spaced two apart, 0 through 8. Any odd value, for example
        /// (eTaskCompletion)3, is not a key in the table, so GetTaskCompletionName returns null for
        /// it.
        /// </summary>
        public enum eTaskCompletion { eTaskCompletion_NotStarted = 0, eTaskCompletion_InProgess = 2, eTaskCompletion_Completed = 4, eTaskCompletion_Waiting = 6, eTaskCompletion_Deferred = 8 };
        public enum eTaskPriority { eTaskPriority_Low, eTaskPriority_Normal, eTaskPriority_High };
        public enum eTaskResponse { eTaskResponse_Simple, eTaskResponse_Assigned, eTaskResponse_Accepted, eTaskResponse_Declined }; // From oltaskresponse enum
        
        private Dictionary<eTaskCompletion, string> _taskCompletion = null;
        private Dictionary<eTaskPriority, string> _taskPriority = null;
        /// <summary>
        /// Built by SetupTaskResponseMap in the constructor, or lazily by GetTaskRepsonseName.
        /// </summary>
        private Dictionary<eTaskResponse, string> _taskResponse = null;

        private Dictionary<eCalendarImportance, string> _calendarImportance = null;
        private Dictionary<eCalendarAvailablity, string> _calendarAvailability = null;

        /// <summary>
        /// These names match the GallaViaEnum and OutlookEnum strings for the same members, so a
        /// name can be compared across the three classes even where the int values differ.
        /// </summary>
        public const string BS_TASK_PRIORITY_HIGH = "High";
        public const string BS_TASK_PRIORITY_NORMAL = "Normal";
        public const string BS_TASK_PRIORITY_LOW = "Low";

        public const string BS_TASK_COMPLETION_INPROGRESS = "In Progress";
        public const string BS_TASK_COMPLETION_NOTSTARTED = "Not Started";
        public const string BS_TASK_COMPLETION_WAITING = "Waiting";
        public const string BS_TASK_COMPLETION_COMPLETED = "Completed";
        public const string BS_TASK_COMPLETION_DEFERRED = "Deferred";

        public const string BS_TASK_RESPONSE_SIMPLE = "Simple";
        public const string BS_TASK_RESPONSE_ASSIGNED = "Assigned";
        public const string BS_TASK_RESPONSE_ACCEPTED = "Accepted";
        public const string BS_TASK_RESPONSE_DECLINED = "Declined";

        public const string BS_CALENDAR_IMPORTANCE_HIGH = "High";
        public const string BS_CALENDAR_IMPORTANCE_NORMAL = "Normal";
        public const string BS_CALENDAR_IMPORTANCE_LOW = "Low";

        public const string BS_CALENDAR_AVAILABILITY_FREE = "Free";
        public const string BS_CALENDAR_AVAILABILITY_TENT = "Tentative";
        public const string BS_CALENDAR_AVAILABILITY_BUSY = "Busy";
        public const string BS_CALENDAR_AVAILABILITY_OO = "Out of Office";       
      
        // prepare the dictionary for all these enumerations
        public NormalizedEnum(string culture)
        {
            // Same culture handling as GallaViaEnum: empty becomes "en", and an invalid name
            // leaves every map null until a Name lookup rebuilds its own.
            if (culture.Length == 0)
                culture = "en";
            // Only the CultureInfo call can throw here, and it runs first, so either all five
            // tables are built or none is.
            try
            {
                CultureInfo ci = new CultureInfo(culture, false);
                SetupTaskPriorityMap();
                SetupTaskCompletionMap();
                SetupTaskResponseMap();
                SetupCalendarImportanceMap();
                SetupCalendarAvailabilityMap();
            }
            catch (ArgumentException)
            {
            }

        }

        private Dictionary<eTaskPriority, string> SetupTaskPriorityMap()
        {
            _taskPriority = new Dictionary<eTaskPriority, string>();
            _taskPriority.Add(eTaskPriority.eTaskPriority_Low, BS_TASK_PRIORITY_LOW);
            _taskPriority.Add(eTaskPriority.eTaskPriority_Normal, BS_TASK_PRIORITY_NORMAL);
            _taskPriority.Add(eTaskPriority.eTaskPriority_High, BS_TASK_PRIORITY_HIGH);
            return _taskPriority;
        }
        /// <summary>
        /// Returns the name, or null for a value that is not Low, Normal or High.
        /// </summary>
        public string GetTaskPriorityName(eTaskPriority priorityKey)
        {
            if (_taskPriority == null)
                SetupTaskPriorityMap();

            if (_taskPriority.ContainsKey(priorityKey))
                return _taskPriority[priorityKey];
            else
                return null;
        }
        /// <summary>
        /// Returns the live table, which is null if the constructor's setup failed and no lookup
        /// has rebuilt it.
        /// </summary>
        public Dictionary<eTaskPriority, string> GetTaskPriorityMap()
        {
            return _taskPriority;
        }

        private Dictionary<eTaskCompletion, string> SetupTaskCompletionMap()
        {
            _taskCompletion = new Dictionary<eTaskCompletion, string>();
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_NotStarted, BS_TASK_COMPLETION_NOTSTARTED);
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_InProgess, BS_TASK_COMPLETION_INPROGRESS);
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_Completed, BS_TASK_COMPLETION_COMPLETED);
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_Waiting, BS_TASK_COMPLETION_WAITING);
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_Deferred, BS_TASK_COMPLETION_DEFERRED);
            return _taskCompletion;
        }

        /// <summary>
        /// A value cast from an int that is not 0, 2, 4, 6 or 8 returns null.
        /// </summary>
        public string GetTaskCompletionName(eTaskCompletion CompletionKey)
        {
            if (_taskCompletion == null)
                SetupTaskCompletionMap();

            if (_taskCompletion.ContainsKey(CompletionKey))
                return _taskCompletion[CompletionKey];
            else
                return null;
        }

        public Dictionary<eTaskCompletion, string> GetTaskCompletionMap()
        {
            return _taskCompletion;
        }

        /// <summary>
        /// Four entries, Simple through Declined, numbered 0 to 3 by declaration order.
        /// </summary>
        private Dictionary<eTaskResponse, string> SetupTaskResponseMap()
        {
            _taskResponse = new Dictionary<eTaskResponse, string>();
            _taskResponse.Add(eTaskResponse.eTaskResponse_Simple, BS_TASK_RESPONSE_SIMPLE);
            _taskResponse.Add(eTaskResponse.eTaskResponse_Assigned, BS_TASK_RESPONSE_ASSIGNED);
            _taskResponse.Add(eTaskResponse.eTaskResponse_Accepted, BS_TASK_RESPONSE_ACCEPTED);
            _taskResponse.Add(eTaskResponse.eTaskResponse_Declined, BS_TASK_RESPONSE_DECLINED);
            return _taskResponse;
        }

        /// <summary>
        /// Builds the response table lazily and returns one of the four names, or null for any
        /// other value.
        /// </summary>
        public string GetTaskRepsonseName(eTaskResponse statusKey)
        {
            if (_taskResponse == null)
                SetupTaskResponseMap();

            if (_taskResponse.ContainsKey(statusKey))
                return _taskResponse[statusKey];
            else
                return null;
        }

        /// <summary>
        /// May return null, because only GetTaskRepsonseName rebuilds this table after a failed
        /// constructor.
        /// </summary>
        public Dictionary<eTaskResponse, string> GetTaskResponseMap()
        {
            return _taskResponse;
        }
 
        /// <summary>
        /// Three entries here against two in the other classes: Low is 0, Normal is 1 and High is
        /// 2.
        /// </summary>
        private Dictionary<eCalendarImportance, string> SetupCalendarImportanceMap()
        {
            _calendarImportance = new Dictionary<eCalendarImportance, string>();
            _calendarImportance.Add(eCalendarImportance.eCalendarImportance_Low, BS_CALENDAR_IMPORTANCE_LOW);
            _calendarImportance.Add(eCalendarImportance.eCalendarImportance_Normal, BS_CALENDAR_IMPORTANCE_NORMAL);
            _calendarImportance.Add(eCalendarImportance.eCalendarImportance_High, BS_CALENDAR_IMPORTANCE_HIGH);
            return _calendarImportance;
        }
        /// <summary>
        /// Built only by the constructor, so this is null when the culture check threw.
        /// </summary>
        public Dictionary<eCalendarImportance, string> GetCalendarImportancesMap()
        {
             return _calendarImportance;
        }

        private Dictionary<eCalendarAvailablity, string> SetupCalendarAvailabilityMap()
        {
            _calendarAvailability = new Dictionary<eCalendarAvailablity, string>();
            _calendarAvailability.Add(eCalendarAvailablity.eCalendarAvailablity_Free, BS_CALENDAR_AVAILABILITY_FREE);
            _calendarAvailability.Add(eCalendarAvailablity.eCalendarAvailablity_Tenative, BS_CALENDAR_AVAILABILITY_TENT);
            _calendarAvailability.Add(eCalendarAvailablity.eCalendarAvailablity_Busy, BS_CALENDAR_AVAILABILITY_BUSY);
            _calendarAvailability.Add(eCalendarAvailablity.eCalendarAvailablity_OutOfOffice, BS_CALENDAR_AVAILABILITY_OO);
            return _calendarAvailability;
        }
        /// <summary>
        /// Built only by the constructor, so this is null when the culture check threw.
        /// </summary>
        public Dictionary<eCalendarAvailablity, string> GetCalendarAvailablityMap()
        {
            return _calendarAvailability;
        }
    }


    #region Registration

    // Creates the per-OEM user folders, copies data files into them and looks up mapping files
    class EngineRegistration
    {
        /// <summary>
        /// The OEM id forms one level of every default path, for example
        /// ApplicationData\XCPCSync.OEM\&lt;id&gt;\Mapping. It is set once and never changed.
        /// </summary>
        readonly string m_csOEMId;

        /// <summary>
        /// This constructor is used when the OEM ID is already known.
        /// </summary>
        internal EngineRegistration(string csOEMId)
        {
            m_csOEMId = csOEMId;
        }

        // function to return the OEM ID
        internal string GetOEMID()
        {
            return m_csOEMId;
        }

        // Creates a User folder if one doesn't already exist
        internal void CreateUserFolder(string sFolderName, string sUserPath)
        {
            // An empty sUserPath selects the default root under ApplicationData. Otherwise the
            // folder goes directly under sUserPath, with no OEM id level.
            string sFolderPath;
            
            // If they want us to use the default path then figure out what that would be
            if (sUserPath.Length == 0)
            {
                sFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\XCPCSync.OEM\\" + m_csOEMId + "\\" + sFolderName;
            }
            else
            {
                sFolderPath = sUserPath + "\\" + sFolderName;
            }

            // Directory.CreateDirectory also creates any missing parent folders, so the
            // XCPCSync.OEM and OEM id levels appear on first use.
            if (!Directory.Exists(sFolderPath))
            {
                Directory.CreateDirectory(sFolderPath);
            }
        }

        /// <summary>
        /// Copies each top-level file of sEnginePath\sFolderName into the user folder, resolved the
        /// same way as in CreateUserFolder. That folder must already exist, so call
        /// CreateUserFolder first with the same folder name and user path, or File.Copy throws
        /// DirectoryNotFoundException.
        /// </summary>
        internal void CopyDataToUserFolder(string sFolderName, string sEnginePath, string sUserPath)
        {
            string sTargetPath;
            string[] sFiles;

            // The source is always under the engine path, whatever sUserPath holds.
            sTargetPath = sEnginePath + "\\" + sFolderName;
            string sCopyPath;

            // If they want us to use the default path then figure out what that would be
            if (sUserPath.Length == 0)
            {
                sCopyPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\XCPCSync.OEM\\" + m_csOEMId + "\\" + sFolderName;
            }
            else
            {
                sCopyPath = sUserPath + "\\" + sFolderName;
            }

            // GetFiles without a pattern lists files only, not subfolders, and throws if the
            // engine folder does not exist.
            sFiles = System.IO.Directory.GetFiles(sTargetPath);    // get all the files in the schema folder
            foreach (string sFile in sFiles)
            {
                // A file already in the user folder is skipped, so copies the user has changed
                // survive later calls. For example, if the engine folder holds a.xml and b.xml and
                // only a.xml is in the user folder, only b.xml is copied.
                if (!System.IO.File.Exists(sCopyPath + "\\" + Path.GetFileName(sFile)))
                    System.IO.File.Copy(sFile, sCopyPath + "\\" + Path.GetFileName(sFile), true);
            }
        }

        /// <summary>
        /// Finds the mapping file for two type pairs and returns its bare file name, not its path.
        /// It returns an empty string when neither folder has the file.
        /// </summary>
        internal string GetMappingFileName(int lTrans1Type, int lApp1Type, int lTrans2Type, int lApp2Type, string sUserPath)
        {
            string sCopyPath;
            string sFileName;
            FileInfo f;

            // For example, arguments 1, 2, 3, 4 give DM_1_2__3_4.adt. A double underscore joins
            // the pairs, so swapping the two pairs names a different file.
            sFileName = "DM_" + lTrans1Type + "_" + lApp1Type + "__" + lTrans2Type + "_" + lApp2Type + ".adt";

            // If they want us to use the default path then figure out what that would be
            if (sUserPath.Length == 0)
            {
                // The default user mapping folder uses the same root and OEM id as
                // CreateUserFolder, with Mapping as the folder name.
                sCopyPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\XCPCSync.OEM\\" + m_csOEMId + "\\Mapping";
            }
            else
            {
                sCopyPath = sUserPath + "\\Mapping";
            }
            // The user mapping folder is checked first, then the shared mapping folder under
            // CommonProgramFiles for the same OEM id.
            f = new FileInfo(sCopyPath + "\\" + sFileName);
            if (!f.Exists)
            {
                // The shared fallback ignores sUserPath and always uses the OEM id.
                sCopyPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles) + "\\XCPCSync.OEM\\" + m_csOEMId + "\\Mapping";
                f = new FileInfo(sCopyPath + "\\" + sFileName);
                // Only the name is returned, so the caller cannot tell which of the two folders
                // held the file.
                if (!f.Exists)
                    sFileName = "";
            }
            else
                sFileName = f.Name;
            return sFileName;
        }

    }

    #endregion

    /// <summary>
    /// Maps the Outlook Task and Calendar enumerations to the English names that the device
    /// understands.
    /// </summary>
    internal class OutlookEnum
    {
        /// <summary>
        /// Same numbering as GallaViaEnum: Low is 0 and High is 1, so an int cast to
        /// NormalizedEnum.eCalendarImportance maps High to Normal.
        /// </summary>
        public enum eCalendarImportance { eCalendarImportance_Low, eCalendarImportance_High };
        public enum eCalendarAvailablity { eCalendarAvailablity_Free, eCalendarAvailablity_Tenative, eCalendarAvailablity_Busy, eCalendarAvailablity_OutOfOffice };
        public enum eTaskCompletion { eTaskCompletion_NotStarted, eTaskCompletion_InProgess, eTaskCompletion_Completed, eTaskCompletion_Waiting, eTaskCompletion_Deferred };
        public enum eTaskPriority { eTaskPriority_Low, eTaskPriority_Normal, eTaskPriority_High };
        public enum eTaskResponse { eTaskResponse_Simple, eTaskResponse_Assigned, eTaskResponse_Accepted, eTaskResponse_Declined }; // From oltaskresponse enum
        
        /// <summary>
        /// Each table stays null if the constructor's culture check throws, until a matching Name
        /// method builds it. The calendar tables have no such method.
        /// </summary>
        private Dictionary<eTaskCompletion, string> _taskCompletion = null;
        private Dictionary<eTaskPriority, string> _taskPriority = null;
        private Dictionary<eTaskResponse, string> _taskResponse = null;
        private Dictionary<eCalendarImportance, string> _calendarImportance = null;
        private Dictionary<eCalendarAvailablity, string> _calendarAvailability = null;

        /// <summary>
        /// Plain English constants, the same strings as in the other two classes, independent of
        /// the culture argument.
        /// </summary>
        public const string OL_TASK_PRIORITY_HIGH = "High";
        public const string OL_TASK_PRIORITY_NORMAL = "Normal";
        public const string OL_TASK_PRIORITY_LOW = "Low";

        public const string OL_TASK_COMPLETION_INPROGRESS = "In Progress";
        public const string OL_TASK_COMPLETION_NOTSTARTED = "Not Started";
        public const string OL_TASK_COMPLETION_WAITING = "Waiting";
        public const string OL_TASK_COMPLETION_COMPLETED = "Completed";
        public const string OL_TASK_COMPLETION_DEFERRED = "Deferred";

        public const string OL_TASK_RESPONSE_SIMPLE = "Simple";
        public const string OL_TASK_RESPONSE_ASSIGNED = "Assigned";
        public const string OL_TASK_RESPONSE_ACCEPTED = "Accepted";
        public const string OL_TASK_RESPONSE_DECLINED = "Declined";

        public const string OL_CALENDAR_IMPORTANCE_HIGH = "High";
        public const string OL_CALENDAR_IMPORTANCE_LOW = "Low";

        public const string OL_CALENDAR_AVAILABILITY_FREE = "Free";
        public const string OL_CALENDAR_AVAILABILITY_TENT = "Tentative";
        public const string OL_CALENDAR_AVAILABILITY_BUSY = "Busy";
        public const string OL_CALENDAR_AVAILABILITY_OO = "Out of Office";
      
        // prepare the dictionary for all these enumerations
        public OutlookEnum(string culture)
        {
            // A null culture throws NullReferenceException here. An empty one becomes "en".
            if (culture.Length == 0)
                culture = "en";
            try
            {
                // Only this call can throw ArgumentException, and it runs first, so either all
                // five tables are built or none is.
                CultureInfo ci = new CultureInfo(culture,false);
                SetupTaskPriorityMap();
                SetupTaskCompletionMap();
                SetupTaskResponseMap();
                SetupCalendarImportanceMap();
                SetupCalendarAvailabilityMap();
            }
            catch (ArgumentException)
            {
            }

        }

        /// <summary>
        /// Replaces the table with a new dictionary on each call, so repeated calls never hit a
        /// duplicate-key Add.
        /// </summary>
        private Dictionary<eTaskPriority, string> SetupTaskPriorityMap()
        {
            _taskPriority = new Dictionary<eTaskPriority, string>();
            _taskPriority.Add(eTaskPriority.eTaskPriority_Low, OL_TASK_PRIORITY_LOW);
            _taskPriority.Add(eTaskPriority.eTaskPriority_Normal, OL_TASK_PRIORITY_NORMAL);
            _taskPriority.Add(eTaskPriority.eTaskPriority_High, OL_TASK_PRIORITY_HIGH);
            return _taskPriority;
        }
        /// <summary>
        /// Builds the table lazily, then returns the name or null for an out-of-range value.
        /// </summary>
        public string GetTaskPriorityName(eTaskPriority priorityKey)
        {
            if (_taskPriority == null)
                SetupTaskPriorityMap();

            if (_taskPriority.ContainsKey(priorityKey))
                return _taskPriority[priorityKey];
            else
                return null;
        }
        /// <summary>
        /// Returns the stored dictionary, not a copy, or null if setup failed and no lookup has
        /// run.
        /// </summary>
        public Dictionary<eTaskPriority, string> GetTaskPriorityMap()
        {
            return _taskPriority;
        }

        private Dictionary<eTaskCompletion, string> SetupTaskCompletionMap()
        {
            _taskCompletion = new Dictionary<eTaskCompletion, string>();
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_NotStarted, OL_TASK_COMPLETION_NOTSTARTED);
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_InProgess, OL_TASK_COMPLETION_INPROGRESS);
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_Completed, OL_TASK_COMPLETION_COMPLETED);
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_Waiting, OL_TASK_COMPLETION_WAITING);
            _taskCompletion.Add(eTaskCompletion.eTaskCompletion_Deferred, OL_TASK_COMPLETION_DEFERRED);
            return _taskCompletion;
        }

        /// <summary>
        /// Values 0 to 4 map to names, and anything else returns null.
        /// </summary>
        public string GetTaskCompletionName(eTaskCompletion CompletionKey)
        {
            if (_taskCompletion == null)
                SetupTaskCompletionMap();

            if (_taskCompletion.ContainsKey(CompletionKey))
                return _taskCompletion[CompletionKey];
            else
                return null;
        }

        /// <summary>
        /// Null until the constructor or GetTaskCompletionName builds the table.
        /// </summary>
        public Dictionary<eTaskCompletion, string> GetTaskCompletionMap()
        {
            return _taskCompletion;
        }

        private Dictionary<eTaskResponse, string> SetupTaskResponseMap()
        {
            _taskResponse = new Dictionary<eTaskResponse, string>();
            _taskResponse.Add(eTaskResponse.eTaskResponse_Simple, OL_TASK_RESPONSE_SIMPLE);
            _taskResponse.Add(eTaskResponse.eTaskResponse_Assigned, OL_TASK_RESPONSE_ASSIGNED);
            _taskResponse.Add(eTaskResponse.eTaskResponse_Accepted, OL_TASK_RESPONSE_ACCEPTED);
            _taskResponse.Add(eTaskResponse.eTaskResponse_Declined, OL_TASK_RESPONSE_DECLINED);
            return _taskResponse;
        }

        /// <summary>
        /// Builds the response table lazily and returns one of the four names, or null for any
        /// other value.
        /// </summary>
        public string GetTaskRepsonseName(eTaskResponse statusKey)
        {
            if (_taskResponse == null)
                SetupTaskResponseMap();

            if (_taskResponse.ContainsKey(statusKey))
                return _taskResponse[statusKey];
            else
                return null;
        }

        /// <summary>
        /// Returns the live table, or null if no build has happened.
        /// </summary>
        public Dictionary<eTaskResponse, string> GetTaskResponseMap()
        {
            return _taskResponse;
        }

        private Dictionary<eCalendarImportance, string> SetupCalendarImportanceMap()
        {
            _calendarImportance = new Dictionary<eCalendarImportance, string>();
            _calendarImportance.Add(eCalendarImportance.eCalendarImportance_Low, OL_CALENDAR_IMPORTANCE_LOW);
            _calendarImportance.Add(eCalendarImportance.eCalendarImportance_High, OL_CALENDAR_IMPORTANCE_HIGH);
            return _calendarImportance;
        }
        /// <summary>
        /// Built only by the constructor, so this is null when the culture check threw.
        /// </summary>
        public Dictionary< eCalendarImportance, string> GetCalendarImportancesMap()
        {
             return _calendarImportance;
        }

        private Dictionary<eCalendarAvailablity, string> SetupCalendarAvailabilityMap()
        {
            _calendarAvailability = new Dictionary<eCalendarAvailablity, string>();
            _calendarAvailability.Add(eCalendarAvailablity.eCalendarAvailablity_Free, OL_CALENDAR_AVAILABILITY_FREE);
            _calendarAvailability.Add(eCalendarAvailablity.eCalendarAvailablity_Tenative, OL_CALENDAR_AVAILABILITY_TENT);
            _calendarAvailability.Add(eCalendarAvailablity.eCalendarAvailablity_Busy, OL_CALENDAR_AVAILABILITY_BUSY);
            _calendarAvailability.Add(eCalendarAvailablity.eCalendarAvailablity_OutOfOffice, OL_CALENDAR_AVAILABILITY_OO);
            return _calendarAvailability;
        }
        /// <summary>
        /// Built only by the constructor, so this is null when the culture check threw.
        /// </summary>
        public Dictionary<eCalendarAvailablity, string> GetCalendarAvailablityMap()
        {
            return _calendarAvailability;
        }
    }
}
namespace iAnywhere.SyncApi.SyncActions
{
    /// <summary>
    /// This class is used by the ui to inspect group, schemas, records upon reciept of IRErrorInformation
    /// objects. When the engine fires the onrecorderrorwarning event, it will return a variant containing
    /// an IRErrorInformation object. the API wraps this into an ErrorWarning object ready for inspection.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IErrorWarning))]
    public class ErrorWarning : IErrorWarning
    {
        /// <summary>
        /// The values are 1 and 2 because the constructor casts the engine's int straight to this
        /// type. Any other int gives an unnamed EWType value.
        /// </summary>
        public enum EWType { ErrorType = 1, WarningType = 2 };
        /// <summary>
        /// E_WARN_SKIP is another name for DoNotSync. Both are 2, so the two compare equal.
        /// </summary>
        public enum EWAction { Ignore = 1, DoNotSync = 2, E_WARN_SKIP = DoNotSync };

        /// <summary>
        /// These are filled once in the constructor. Only Action goes back to the engine after
        /// that.
        /// </summary>
        readonly EWType type;
        readonly int appId;
        readonly int contractId;
        readonly int recordAppId;
        string appDisplayName;
        string message;
        string recordData;
        string recordId;
        bool isNew;
        int messageID;

        /// <summary>
        /// Kept for the Action property, which reads and writes the error action through it on
        /// every access.
        /// </summary>
        NorriRix.IRErrorInformation engineErrorInfo;

        internal ErrorWarning(NorriRix.IRErrorInformation engineErrorInfo, int contractId, int appId, string recordId, string appDisplayName)
        {
            this.engineErrorInfo = engineErrorInfo;
            this.contractId = contractId;
            this.appId = appId;
            this.recordId = recordId;
            this.appDisplayName = appDisplayName;
            // recordData and message start empty, so a failed engine call still leaves text in
            // them rather than null.
            this.recordData = "";
            this.message = "";

            // ErrorType is the default that stays when get_ErrorType is not reached.
            this.type = EWType.ErrorType;

            int recordDataLength = 0;
            string noColumnsString = "";
            // The calls run in order, and the catch swallows any exception, so a failure keeps
            // whatever the earlier steps set. For example, if get_ErrorString throws, RecordData
            // holds what GetRecordAsString wrote, while Message stays empty, MessageID 0,
            // RecordType ErrorType, IsNew false and RecordAppId 0.
            try
            {
                // Writes the record text into recordData through the ref argument.
                engineErrorInfo.GetRecordAsString(appId, contractId, recordId, recordDataLength, noColumnsString, ref recordData);
                string retStr = engineErrorInfo.get_ErrorString(appId, recordId);

                // The error string is passed to SyncAPI.Error.GetErrorObject, whose _errorCode and
                // _description fields become MessageID and Message.
                ErrorObject eo = SyncAPI.Error.GetErrorObject(retStr);
                this.messageID = eo._errorCode;
                this.message = eo._description;

                // A direct cast with no range check, so the engine's int becomes RecordType as it
                // is.
                this.type = (EWType)engineErrorInfo.get_ErrorType(appId, recordId);

                // Any nonzero result counts as new, and only 0 gives false.
                this.isNew = !(0 == engineErrorInfo.IsNew(appId, recordId));
                // Read last, so any earlier failure leaves it at 0.
                this.recordAppId = engineErrorInfo.GetRecordAppId(appId, recordId);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the description, or an empty string if the constructor stopped before setting
        /// it.
        /// </summary>
        override public string ToString()
        {
            return message;
        }

        /// <summary>
        /// The record as text, captured at construction and never refreshed.
        /// </summary>
        public string RecordData
        {
            get { return recordData; }
        }

        public string Message
        {
            get { return message; }
        }

        public string RecordId
        {
            get { return recordId; }
        }

        /// <summary>
        /// Defaults to ErrorType unless the engine call in the constructor succeeded.
        /// </summary>
        public EWType RecordType
        {
            get { return type; }
        }

        /// <summary>
        /// Not cached: each get asks the engine, so a change made elsewhere shows up at once.
        /// </summary>
        public EWAction Action
        {
            get
            {
                // DoNotSync is the result when the engine call throws.
                EWAction action = EWAction.DoNotSync;
                try
                {
                    // The engine's int is cast without a check, so values other than 1 and 2 pass
                    // through unnamed.
                    action = (EWAction)engineErrorInfo.get_ErrorAction(appId, recordId);
                }
                catch (Exception)
                {
                }

                return action;
            }
            set
            {
                EWAction ewAction = value;

                // A failed write is swallowed silently, so reading Action afterwards shows the
                // engine's value, which may still be the old action.
                try
                {
                    engineErrorInfo.set_ErrorAction(appId, recordId, (int)ewAction);
                }
                catch (Exception)
                {
                }
            }
        }

        public int AppId
        {
            get { return appId; }
        }

        public int ContractId
        {
            get { return contractId; }
        }

        public string ApplicationDisplayName
        {
            get { return appDisplayName; }
        }

        /// <summary>
        /// Captured once at construction from the engine's IsNew result.
        /// </summary>
        public bool IsNew
        {
            get { return isNew; }
        }

        public int RecordAppId
        {
            get { return recordAppId; }
        }

        /// <summary>
        /// The _errorCode from the parsed error string, or 0 if parsing was not reached.
        /// </summary>
        public int MessageID
        {
            get { return messageID; }
        }
     };
}
