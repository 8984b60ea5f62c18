namespace Torrora.Application.Utilities.Constants
{
    /// <summary>
    /// Holds the event ids, registry value names and fixed log texts shared by the sync engine. The
    /// members are static fields, not const, so other assemblies read the values from this one at
    /// run time instead of copying them in at build time.
    /// </summary>
    public static class LogConstants
    {
        //Registry key for Event Log level
        public static string EVENT_LEVEL = "EventLogLevel";

        //Registry key for Exception log
        public static string EXCEPTION_LOG = "ExceptionLog";

        //Code for all FENRETO flow log messages
        public static string LOG_APP_CODE = "FENRETO_FLOW";

        //Application name
        public static string LOG_APP_NAME = "GallaVia Media Sync";

        //Application ID for event logging
        public static uint LOG_APP_ID = 200;

        //Maximum log level
        public static int LOG_MAX_LOGLEVEL = 6;

        //Log event ID for close log message
        public static int LOG_ID_CLOSE_LOG = 38001;

        // Code for all FENRETO usage log messages
        public static string LOG_APP_USAGE_CODE = "FENRETO_USAGE";

        // Encoding for new line characters
        public static string LOG_NEWLINE_ESCAPE_CODE = "{CRLF}";

        // Code for all FENRETO exception log messages
        public static string LOG_APP_EXCEPTION_CODE = "FENRETO_EXCEPTION";

        //Log message for close log
        public static string LOG_MSG_CLOSE_LOG = "Closing current log and creating new log file.";

        //Log event ID for invalid log ID
        public static int LOG_ID_INVALID_LOG_ID = 58000;

        //Default values for storing logging preferences
        public static int LOG_DEFAULT_LEVEL = 3;
        /// <summary>
        /// This is the default for the size setting whose registry value name is given by MAX_SIZE.
        /// It sits beside LOG_DEFAULT_LEVEL, which lies within the 0 to LOG_MAX_LOGLEVEL range.
        /// </summary>
        public static int LOG_DEFAULT_MAX_SIZE = 25;

        //Log event ID for active not found
        public static int LOG_ID_ACTIVE_NOT_FOUND = 38005;

        //Log event ID for applicable updates
        public static int LOG_ID_APPLICABLE_UPDATES = 38035;

        //Log event ID for available space
        public static int LOG_ID_AVAILABLE_SPACE = 39008;

        //Log event ID for total calculated space and total media file sizes
        public static int LOG_ID_CALCULATED_SPACE = 39013;

        //Log event ID for log messages that are always logged
        public static int LOG_ID_ALWAYS_LOG = 50002;

        //Log event ID for uber debug log messages
        public static int LOG_ID_UBER_DEBUG = 40002;

        /// <summary>
        /// Unique ID for iTunes not installed diagnostic log message.
        /// 
        /// </summary>
        public static int LOG_ID_ITUNES_NOT_INSTALLED = 40003;

        //Log event ID for image utility errors
        public static int LOG_ID_IMAGE_UTILTY_ERROR = 40005;

        //Log event ID for ignored exceptions
        public static int LOG_ID_IGNORED_EXCEPTION = 40006;

        //Log event ID for base64 conversion error
        public static int LOG_ID_FENRETO_CORRUPT = 19901;

        //Log event ID for file download failures
        public static int LOG_ID_WEBFILE_DOWNLOAD_FAILED = 19900;

        //Log event ID for bits error
        public static int LOG_ID_BITS_ERROR = 18001;

        //Log event ID for checksum error
        public static int LOG_ID_CHECKSUM_ERROR = 19004;

        //Log event ID for file cert failure
        public static int LOG_ID_FILE_CERT_FAILED = 38032;

        //Log event ID for file cert validation failure
        public static int LOG_ID_FILE_CERT_VALIDATION_FAILED = 38033;

        //Log event ID for timer reset due to active process blocking the update
        public static int LOG_ID_INST_TIMER_RESET = 38025;

        //Log event ID for maximum available update
        public static int LOG_ID_MAX_AVAILABLE_UPDATE = 38034;

        //Log event ID for no reminder expired
        public static int LOG_ID_INST_REMINDER_NOT_EXPIRED = 38027;

        //Log event ID for update starting
        public static int LOG_ID_INST_START = 38023;

        //Log event ID for update Installation Success
        public static int LOG_ID_INST_START_SUCCESS = 38024;

        //Log event ID for update found
        public static int LOG_ID_INST_UPD_FOUND = 38026;

        //Log event ID for no update found
        public static int LOG_ID_INST_UPD_NOT_FOUND = 38029;

        //Log event ID for update running
        public static int LOG_ID_INST_RUNNING_UPDATE = 38030;

        //Log event ID for installation error
        public static int LOG_ID_INSTALL_ERROR = 18006;

        //Log event ID for installed version
        public static int LOG_ID_INSTALLED_VER = 38017;

        //Log event ID for instructions found
        public static int LOG_ID_INSTRUCTIONS_FOUND = 38009;

        //Log event ID for controller stopped error
        public static int LOG_ID_CONTROLLER_STOP = 38010;

        // Log event ID for the log cleaning start.
        public static int LOG_ID_LOG_CLEANING_STARTED = 37001;

        // Log event ID for the log cleaning success.
        public static int LOG_ID_LOG_CLEANING_SUCCESSFUL = 37002;

        // Log event ID for the log cleaning failure.
        public static int LOG_ID_LOG_CLEANING_FAILED = 37003;

        //Log message for copy complete
        public static string LOG_MSG_FILE_COPY_COMPLETE = "File copy complete.";

        //Log event ID for connection established with host to WMP
        public static int LOG_ID_CONNECT = 38036;

        //Log event ID for connection lost with host to WMP
        public static int LOG_ID_DISCONNECT = 38037;

        //Log event ID to indicate the total number of unsupported files
        public static int LOG_ID_UNSUPPORTED_FILES = 39004;

        //Log event ID for delete error
        public static int LOG_ID_DELETE_FILE_ERROR = 19012;
        /// <summary>
        /// This shares the comment above with LOG_ID_DELETE_FILE_ERROR. Both are in the 19xxx block
        /// used by most error ids in this class.
        /// </summary>
        public static int LOG_ID_DELETE_TEMP_FILE_ERROR = 19011;

        //Log event ID for device information
        public static int LOG_ID_DEVICE_INFO = 39007;

        //Log event ID for download expired
        public static int LOG_ID_DOWNLOAD_EXPIRED = 38031;

        //Log event ID for download found
        public static int LOG_ID_DOWNLOAD_FOUND = 38003;

        //Log event ID for download older
        public static int LOG_ID_DOWNLOAD_OLDER = 38008;

        /// <summary>
        /// Unique id for file system error.
        /// </summary>
        public static int LOG_ID_DRIVE_DELETE_ERROR = 19023;

        /// <summary>
        /// unique id for drive update.
        /// </summary>
        public static int LOG_ID_DRIVE_UPDATE_ERROR = 19025;

        //Log event ID for extract archive
        public static int LOG_ID_EXTRACT_ARCHIVE = 38020;

        //Log event ID for incomplete install
        public static int LOG_ID_INCOMPLETE_INSTALL = 38002;

        //Log event ID for file copy error
        public static int LOG_ID_FILE_COPY = 39002;

        /// <summary>
        /// This is an informational id in the 39xxx file copy block, next to LOG_ID_FILE_COPY and
        /// LOG_ID_FILE_COPY_COMPLETE. It pairs with the LOG_MSG_SYNC_FILE_NOT_FOUND text.
        /// </summary>
        public static int LOG_ID_FILE_NOT_FOUND = 39014;

        //Log event ID for copy complete
        public static int LOG_ID_FILE_COPY_COMPLETE = 39006;

        //Log event ID for file error
        public static int LOG_ID_FILE_COPY_DISCONNECTED_ERROR = 19013;
        /// <summary>
        /// The ids from here to the end of this group are the specific copy failures. Each one sits
        /// in the 19xxx error block, so a new copy failure should take an unused 19xxx value.
        /// </summary>
        public static int LOG_ID_FILE_COPY_ERROR = 19002;
        public static int LOG_ID_FILE_COPY_GET_DRIVESPACE_ERROR = 19019;
        public static int LOG_ID_FILE_COPY_MISSING_ERROR = 19015;
        /// <summary>
        /// This id goes with LOG_MSG_FILE_COPY_NOSPACE_ERROR, the text logged when transfers halt
        /// for lack of memory.
        /// </summary>
        public static int LOG_ID_FILE_COPY_NOSPACE_ERROR = 19014;
        public static int LOG_ID_FILE_COPY_PATHTOOLONG_ERROR = 19028;
        public static int LOG_ID_FILE_COPY_SYSTEM_IO_ERROR = 19018;

        //Log event ID for file transformer error.
        public static int LOG_ID_FILE_TRANSFORM_ERROR = 19050;

        // Log event ID for file transcoder error
        public static int LOG_ID_FILE_TRANSCODE_ERROR = 19051;

        // Log event ID for file bbt transcoding error.
        public static int LOG_ID_FILE_TRANSCODE_BBT_ERROR = 19052;

        //Log event ID for file delete
        public static int LOG_ID_FILE_DELETE = 39003;

        //Log event ID for delete complete
        public static int LOG_ID_FILE_DELETE_COMPLETE = 39009;

        //Log event ID for file error
        public static int LOG_ID_FILE_DELETE_ERROR = 19003;
        /// <summary>
        /// These ids continue the file error group named by the comment above.
        /// </summary>
        public static int LOG_ID_FILE_LIST_COPY_ERROR = 19010;
        public static int LOG_ID_FILE_LIST_PATH_TOO_LONG_ERROR = 19017;
        public static int LOG_ID_FILE_MISSING_ERROR = 19048;

        //Log event IDs for folder delete
        public static int LOG_ID_FOLDER_DELETE = 39010;
        /// <summary>
        /// These ids complete the folder delete group. LOG_MSG_FOLDER_DELETE and
        /// LOG_MSG_FOLDER_DELETE_COMPLETE hold the matching texts.
        /// </summary>
        public static int LOG_ID_FOLDER_DELETE_COMPLETE = 39011;
        public static int LOG_ID_FOLDER_DELETE_ERROR = 39012;

        //Log event IDs for full path operations
        public static int LOG_ID_FULLPATH_CREATE_ENSURED_FOLDER = 39046;
        /// <summary>
        /// The full path ids are not in numeric order here. 39040 through 39046 are spread over
        /// this group, so check the whole group before taking a new number.
        /// </summary>
        public static int LOG_ID_FULLPATH_DELETE = 39041;
        public static int LOG_ID_FULLPATH_HANDLE_OPEN = 39040;
        public static int LOG_ID_FULLPATH_OPEN_READ = 39042;
        public static int LOG_ID_FULLPATH_OPEN_READ_TEXT = 39043;
        public static int LOG_ID_FULLPATH_OPEN_WRITE = 39044;
        public static int LOG_ID_FULLPATH_PATH_TOO_LONG = 39045;

        //Log event ID for file system errors
        public static int LOG_ID_GENERAL_ERROR = 18004;

        //Log event ID for unhandled exception errors.
        public static int LOG_ID_UNHANDLED_EXCEPTION = 18005;

        //Log event ID for general error
        public static int LOG_ID_GENERALERR = 19001;

        //Log event ID for job queue
        public static int LOG_ID_JOB_QUEUE = 38021;

        //Log event ID for job transferred
        public static int LOG_ID_JOB_TRANSFERRED = 38006;

        //Last download updated
        public static int LOG_ID_LAST_DOWNLOAD_VER = 38018;

        //Log event ID for load library errors
        public static int LOG_ID_LOAD_LIB_ERROR = 19006;

        /// <summary>
        /// These ids are the log cleaner failures in the 17xxx block. The cleaning start, success
        /// and failure events use 37001 to 37003 instead.
        /// </summary>
        public static int LOG_ID_LOG_CLEANER_DELETELOGFILES_ERROR = 17002;
        public static int LOG_ID_LOG_CLEANER_DELETELOGFILES_IO_ERROR = 17003;
        public static int LOG_ID_LOG_CLEANER_DELETELOGFOLDERS_ERROR = 17004;
        public static int LOG_ID_LOG_CLEANER_DELETELOGFOLDERS_IO_ERROR = 17005;
        public static int LOG_ID_LOG_CLEANER_GETDIRECTORYSIZE_ERROR = 17001;

        //Log event ID for album art change
        public static int LOG_ID_MOBILE_ALBUMART_CHANGE = 38068;

        //Log event ID for log upload status
        public static int LOG_ID_LOG_UPLOAD_STATUS = 38045;

        //Log event ID for loglevel change
        public static int LOG_ID_LOGLEVEL = 50001;

        //Log event ID for looking for an update
        public static int LOG_ID_INST_LOOKING_FOR_UPD = 38028;

        //Log event ID for reset download version
        public static int LOG_ID_RESET_DOWNLOAD_VER = 38016;

        //Log event ID for schema version
        public static int LOG_ID_SCHEMA_VER = 38019;

        //Log event ID for shutdown
        public static int LOG_ID_SHUTDOWN = 38015;

        /// <summary>
        /// Log event ID for Source Monitor.
        /// </summary>
        public static int LOG_ID_SOURCE_MONITOR_FAILURE = 38059;

        //Log event ID for stop transfer
        public static int LOG_ID_STOP_TRANSFER = 39005;

        /// <summary>
        /// This is the error counterpart of LOG_ID_STOP_TRANSFER (39005). Errors take a 19xxx id
        /// while the informational event uses 39xxx.
        /// </summary>
        public static int LOG_ID_STOP_TRANSFER_ERROR = 19009;

        //Log event ID for synch device Input/Output exception
        public static int LOG_ID_SYNCH_DEVICE_IO_ERROR = 19022;

        //Log event ID for synch interrupted exception
        public static int LOG_ID_SYNCH_INTERRUPTED_ERROR = 19020;

        //Log event ID for synch local Input/Output exception
        public static int LOG_ID_SYNCH_LOCAL_IO_ERROR = 19021;

        // The following is constant used to handle error if the 
        // user changes the name of the synchronizing drive
        public static int LOG_ID_SYNCH_NAME_CHANGE_ERROR = 19027;

        // The following is constant used to handle error if the 
        // user tries to synchronize without a media card
        public static int LOG_ID_SYNCH_NODRIVE_ERROR = 19024;

        // The following is constant used to handle error if the 
        // user tries to synchronize a non-removeable drive
        public static int LOG_ID_SYNCH_NOT_REMOVABLE_DRIVE_ERROR = 19028;

        // Log event ID for transfer info and session info
        public static int LOG_ID_TRANSFER_AND_SESION_INFO = 29003;

        //Log event ID for not applicable update
        public static int LOG_ID_UPDATE_NOT_REQUIRED = 38007;

        //Log event ID for update download complete
        public static int LOG_ID_UPDATE_DOWNLOAD_COMPLETE = 38012;

        //Log event ID for a failed upgrade
        public static int LOG_ID_UPGRADE_ERROR = 18002;

        // Log event ID for Application Usage Data
        public static int LOG_ID_USAGE_DATA_UPLOAD_COMPLETE = 38040;

        // Log event ID for Application Upload Status
        public static int LOG_ID_USAGE_DATA_UPLOAD_STATUS = 38041;

        //Log event ID for USB Error
        public static int LOG_ID_USB_DETECT_ERROR = 19005;

        //Log event ID for version not found
        public static int LOG_ID_VERSION_NOT_FOUND = 38011;

        //Log event ID for write settings
        public static int LOG_ID_WRITE_SETTINGS_ERROR = 19016;

        // Uniuqe Id for the exception encountered while writing the device usage information  
        public static int LOG_ID_WRITE_SETTINGS_ON_MACHINE_ERROR = 19026;

        /// <summary>
        /// This id is for write failures, listed next to LOG_ID_WRITE_TRACK_LIST_ERROR.
        /// </summary>
        public static int LOG_ID_WRITE_TLE_ERROR = 19008;

        /// <summary>
        /// This id sits one below LOG_ID_WRITE_TLE_ERROR in the same 1900x error run.
        /// </summary>
        public static int LOG_ID_WRITE_TRACK_LIST_ERROR = 19007;

        //Log event ID for invalid log value
        public static int LOG_ID_INVALID_VALUE = 19098;

        //Log event ID for XML errors
        public static int LOG_ID_XML_ERROR = 18003;

        //Log event ID for ziperr
        public static int LOG_ID_ZIPERR = 38022;

        //REG Key for log level
        public static string LOG_LEVEL = "DebugLogLevel";

        //Registry key path for logging settings
        public static string LOG_REG_KEY = "Software\\Research In Motion\\GallaVia Media Sync\\Logging";

        //Log event ID for corrupt file
        public static int LOG_ID_FILE_CORRUPT = 19028;

        //Log event ID for an iTunes COM error.
        public static int LOG_ID_ITUNES_COM_ERROR = 19029;

        /// <summary>
        /// The image and thumbnail format errors use the 190xx error block.
        /// </summary>
        public static int LOG_ID_INVALID_IMAGE_FORMAT = 19030;

        /// <summary>
        /// This is a format error id in the same block as LOG_ID_INVALID_IMAGE_FORMAT.
        /// </summary>
        public static int LOG_ID_INVALID_BBTHUMBS_FORMAT = 19031;

        /// <summary>
        /// This format error id sits apart from its neighbours, at 19058.
        /// </summary>
        public static int LOG_ID_INVALID_CHANGES_FORMAT = 19058;

        // Thumbnail cache failures (Torrora.Media.Source ThumbnailDatabaseSession, ThumbnailKeyFile)
        public static int LOG_ID_THUMBNAIL_CACHE_FORMAT_FAILED = 19059;
        public static int LOG_ID_THUMBNAIL_CACHE_CLEANUP_FAILED = 19060;
        public static int LOG_ID_THUMBNAIL_DATABASE_VERSION_INVALID = 29004;
        public static int LOG_ID_THUMBNAIL_CACHE_DUPLICATE_KEY_DETECTED = 29005;
        public static string LOG_MSG_THUMBNAIL_CACHE_FORMAT_FAILED = "Formatting the thumbnail cache failed.";
        public static string LOG_MSG_THUMBNAIL_CACHE_CLEANUP_FAILED = "Loading the thumbnail cache failed; the cache was formatted.";
        public static string LOG_MSG_THUMBNAIL_DATABASE_VERSION_INVALID = "Thumbnail database version is invalid; the database was recreated.";

        // A drop onto a node that was refused (Torrora.Media.Sync SyncEngine "DROP WARNING")
        public static int LOG_ID_DROPERROR = 29006;

        // Data source loaded/failed/unloaded events raised by a sync node (Torrora.Media.Sync NodeBase)
        public static int LOG_ID_NODE_DATASOURCE_MSG = 38071;

        /// <summary>
        /// This id is for device connection failures. LOG_ID_CONNECT and LOG_ID_DISCONNECT (38036,
        /// 38037) cover the informational connect and disconnect events.
        /// </summary>
        public static int LOG_ID_DEVICE_CONNECT_ERROR = 19032;

        /// <summary>
        /// The data source ids start here. Failures take 190xx values, while the refresh success id
        /// below takes 39036.
        /// </summary>
        public static int LOG_ID_DATASOURCE_ATTACH_ERROR = 19033;

        /// <summary>
        /// These two ids split data source XML load failures into access errors and IO errors.
        /// </summary>
        public static int LOG_ID_DATASOURCE_LOAD_XML_ACCESS_ERROR = 19034;
        public static int LOG_ID_DATASOURCE_LOAD_XML_IO_ERROR = 19035;
        /// <summary>
        /// Unlike its neighbours, this id is for a success event, so it sits in the 39xxx block.
        /// </summary>
        public static int log_ID_DATASOURCE_REFRESH_SUCCESS = 39036;

        /// <summary>
        /// These ids cover a COM failure and a cancelled data source load.
        /// </summary>
        public static int LOG_ID_DATASOURCE_LOAD_COM_ERROR = 19037;
        public static int LOG_ID_DATASOURCE_LOAD_CANCELLED = 19040;

        /// <summary>
        /// This is an informational album art cache id in the 39xxx block.
        /// </summary>
        public static int LOG_ID_ALBUM_ART_CACHE = 39038;
        /// <summary>
        /// This id and the two below it cover media items read through WMP.
        /// </summary>
        public static int log_ID_WMP_MEDIA_ITEM_HAS_NO_ID = 19039;

        /// <summary>
        /// These are WMP error ids in the 190xx block.
        /// </summary>
        public static int LOG_ID_WMP_ID_COLLISION = 19041;
        public static int LOG_ID_WMP_COM_ERROR = 19047;

        /// <summary>
        /// This id for iTunes library information uses a 19xxx value.
        /// </summary>
        public static int LOG_ID_ITUNES_LIBRARYINFO = 19042;

        /// <summary>
        /// Unique eventid for supported devices xml not found error.        
        /// </summary>
        public static int LOG_ID_SUPPORTED_DEVICES_XML_NOT_FOUND = 19043;

        /// <summary>
        /// This is an informational version id. The images id below is an error in the supported
        /// devices group.
        /// </summary>
        public static int LOG_ID_VERSION_INFO = 39047;
        /// <summary>
        /// This error id pairs with LOG_ID_SUPPORTED_DEVICES_XML_NOT_FOUND.
        /// </summary>
        public static int LOG_ID_SUPPORTED_DEVICES_IMAGES_NOT_FOUND = 19045;

        /// <summary>
        /// Unique eventid for supported devices xml signature invalid
        /// </summary>
        public static int LOG_ID_SUPPORTED_DEVICES_XML_INVALID_SIGNATURE = 19046;

        /// <summary>
        /// Unique id for handling data source load information messages
        /// </summary>
        public static int LOG_ID_DATASOURCE_LOAD_INFO = 38050;
        /// <summary>
        /// These ids log information before and after a session, next to
        /// LOG_ID_DATASOURCE_LOAD_INFO.
        /// </summary>
        public static int LOG_ID_POST_SESSION_INFO = 38051;
        /// <summary>
        /// This is the "pre" counterpart of LOG_ID_POST_SESSION_INFO and sits one above it.
        /// </summary>
        public static int LOG_ID_PRE_SESSION_INFO = 38052;

        /// <summary>
        /// The file access and file adapter read and write failures use the 180xx range.
        /// </summary>
        public static int LOG_ID_FILE_ACCESS_COMMANDS_WRITE_ERROR = 18053;
        public static int LOG_ID_FILE_ACCESS_COMMANDS_READ_ERROR = 18054;
        /// <summary>
        /// These adapter read failures line up with INFO_ADAPTER_READ_IO_ERROR and
        /// INFO_ADAPTER_READ_ACCESS_ERROR.
        /// </summary>
        public static int LOG_ID_FILE_ADAPTER_READ_IO_ERROR = 18055;
        public static int LOG_ID_FILE_ADAPTER_READ_ACCESS_ERROR = 18056;

        // DataAgent unique log ids
        public static int LOG_ID_THUMBNAILGENERATION = 38057;
        /// <summary>
        /// This id is listed under the DataAgent ids.
        /// </summary>
        public static int LOG_ID_DISPOSED = 38058;

        /// <summary>
        /// Log event id for task
        /// </summary>
        public static int LOG_ID_TASK = 36004;

        //Log Id or message for unsupported image format        
        public static int LOG_ID_UNSUPPORTED_IMAGE_FORMAT = 36111;

        /// <summary>
        /// This id pairs with the LOG_MSG_VIDEO_NOT_TRANSCODED text.
        /// </summary>
        public static int LOG_ID_VIDEO_NOT_TRANSCODED = 19055;

        /// <summary>
        /// These ids trace one video through transcoding: its start parameters, its source info,
        /// audio and render checks, and successful completion.
        /// </summary>
        public static int LOG_ID_VIDEO_TRANSCODING_STARTED_PARAMS = 38060;
        /// <summary>
        /// This id closes the trace that starts at LOG_ID_VIDEO_TRANSCODING_STARTED_PARAMS.
        /// </summary>
        public static int LOG_ID_VIDEO_TRANSCODING_ENDED_SUCCESSFULLY = 38061;
        /// <summary>
        /// This id can go with the VIDEO_SOURCE_INFO prefix text.
        /// </summary>
        public static int LOG_ID_VIDEO_INFO = 38062;
        /// <summary>
        /// This is an audio stream check in the same 3806x run.
        /// </summary>
        public static int LOG_ID_AUDIO_STREAM_NUMBER_SUPPORTED = 38063;
        /// <summary>
        /// This id records the result of a render check during transcoding.
        /// </summary>
        public static int LOG_ID_VIDEO_CAN_BE_RENDERED = 38064;
        /// <summary>
        /// This id records an audio stream check.
        /// </summary>
        public static int LOG_ID_AUDIO_STREAM_EXISTS = 38065;

        /// <summary>
        /// This id is for transcoder factory events and sits apart from the 3806x run.
        /// </summary>
        public static int LOG_ID_VIDEO_TRANSCODER_FACTORY = 38067;

        /// <summary>
        /// These two ids record whether a video is supported or unsupported.
        /// </summary>
        public static int LOG_ID_SUPPORTED_VIDEO = 38069;
        public static int LOG_ID_UNSUPPORTED_VIDEO = 38070;

        /*
         * DeviceDataManager log values
         */

        //Log ids for the files delete notifications
        public static int LOG_ID_ALL_MEDIA_FILE_DELETE_COMPLETE = 40009;

        //Log ids for the fenreto files delete notifications
        public static int LOG_ID_ALL_MEDIA_FENRETO_DELETE_COMPLETE = 40011;

        //Log ids for the folder delete notifications
        public static int LOG_ID_ALL_MEDIA_FOLDER_DELETE_COMPLETE = 40012;

        //Log ids for the all media delete notifications
        public static int LOG_ID_ALL_MEDIA_DELETE_COMPLETE = 39019;


        /// <summary>
        /// These ids are for the duplicate handling steps: discovering, moving, and fixing m3u
        /// playlists.
        /// </summary>
        public static int LOG_ID_DUPLICATE_DISCOVER = 40020;
        /// <summary>
        /// This is the move step of the duplicate handling, between discover and fix.
        /// </summary>
        public static int LOG_ID_DUPLICATE_MOVE = 40021;
        /// <summary>
        /// This is the playlist fix step, the last of the three duplicate ids.
        /// </summary>
        public static int LOG_ID_DUPLICATE_FIX_M3U = 40022;

        /// <summary>
        /// Message used in log file when stopping the transfer
        /// </summary>
        public static string LOG_MSG_STOP_TRANSFER = "Stopping the file transfer.";

        //Message used in log file when file not found on device
        public static string LOG_MSG_SYNC_FILE_NOT_FOUND = "File Not Found: ";

        //Message used in log file when synchronization interrupted
        public static string LOG_MSG_SYNC_INTERRUPTED_ERROR = "Synchronization Interrupted:";

        //Message used in log file when device connection is lost
        public static string LOG_MSG_FILE_COPY_DISCONNECTED_ERROR = "Transfers halted - device disconnected";

        //Log message for no memory on the storage card or internal memory.
        public static string LOG_MSG_FILE_COPY_NOSPACE_ERROR = "Transfers halted - no memory";

        //Log message for unsupported file.
        public static string LOG_MSG_SYNC_UNSUPPORTED_FILE = "Unsupported File: ";

        //Log message for file delete
        public static string LOG_MSG_FILE_DELETE_COMPLETE = "File removal complete.";

        //Log messages for folder delete
        public static string LOG_MSG_FOLDER_DELETE = "Deleting folder: ";
        /// <summary>
        /// This text is logged with LOG_ID_FOLDER_DELETE_COMPLETE.
        /// </summary>
        public static string LOG_MSG_FOLDER_DELETE_COMPLETE = "Folder removal complete.";

        //Log messages for log cleaning
        public static string LOG_MSG_LOG_CLEANING_FAILED = "Log Cleaning Failed.";
        /// <summary>
        /// This text goes with LOG_ID_LOG_CLEANING_STARTED (37001).
        /// </summary>
        public static string LOG_MSG_LOG_CLEANING_STARTED = "Log Cleaning Started.";
        /// <summary>
        /// This text goes with LOG_ID_LOG_CLEANING_SUCCESSFUL (37002).
        /// </summary>
        public static string LOG_MSG_LOG_CLEANING_SUCCESSFUL = "Log Cleaning Successful.";

        //Log message for log upload
        public static string LOG_UPLOAD = "LogUpload";

        //Maximum log size
        public static string MAX_SIZE = "DebugLogMaxSize";

        //Log message for video that could not be transcoded
        public static string LOG_MSG_VIDEO_NOT_TRANSCODED = "This video could not be transcoded";

        //Log message for invalid video encoder characteristics string value
        public static string LOG_MSG_VIDEO_ENCODER_STRING_INVALID = "The video encoder characteristics string value is invalid";

        //Info adapter messages
        public static string INFO_ADAPTER_CONNECTION_STRING_EMPTY = "The ConnectionString can not be empty.";
        /// <summary>
        /// This text goes with the check above it. The empty and null connection string cases each
        /// get their own text.
        /// </summary>
        public static string INFO_ADAPTER_CONNECTION_STRING_NULL = "The ConnectionString can not be null.";
        /// <summary>
        /// The adapter texts come in read and write pairs for IO, access and DataTransport
        /// failures. A new failure kind should add both texts.
        /// </summary>
        public static string INFO_ADAPTER_READ_IO_ERROR = "IO error when trying to read the data.";
        /// <summary>
        /// This is the access failure text for reads.
        /// </summary>
        public static string INFO_ADAPTER_READ_ACCESS_ERROR = "Access error when trying to read the data.";
        /// <summary>
        /// This is the DataTransport failure text for reads.
        /// </summary>
        public static string INFO_ADAPTER_READ_DATATRANSPORT_ERROR = "DataTransport error when trying to read the data.";
        /// <summary>
        /// The write texts mirror the read texts above.
        /// </summary>
        public static string INFO_ADAPTER_WRITE_IO_ERROR = "IO error when trying to write the data.";
        /// <summary>
        /// This is the access failure text for writes.
        /// </summary>
        public static string INFO_ADAPTER_WRITE_ACCESS_ERROR = "Access error when trying to write the data.";
        /// <summary>
        /// This is the DataTransport failure text for writes.
        /// </summary>
        public static string INFO_ADAPTER_WRITE_DATATRANSPORT_ERROR = "DataTransport error when trying to write the data.";

        //Data access messages
        public static string DATA_ACCESS_API_VALIDATE_DATASET_EXISTS = "There is no dataset for this infoType.";
        /// <summary>
        /// These texts go with the data access validation checks: the dataset exists, the version
        /// is current, the class type matches, and the index is valid.
        /// </summary>
        public static string DATA_ACCESS_API_VALIDATE_VERSION_IS_UP_TO_DATE = "Dataset is not set to the most recent version.";
        /// <summary>
        /// This text is used when the class type does not match.
        /// </summary>
        public static string DATA_ACCESS_API_VALIDATE_FORMAT = "Class type does not match.";
        /// <summary>
        /// This text points the caller to the indexed overload.
        /// </summary>
        public static string DATA_ACCESS_API_VALIDATE_HAS_INDEX = "Use IList<T> GetInfoTypeData.";
        /// <summary>
        /// This text is used when an index is already in use.
        /// </summary>
        public static string DATA_ACCESS_API_VALIDATE_INDEX_IS_IN_USE = "This index is currently in use.";
        /// <summary>
        /// This text is used when the index property has already been set.
        /// </summary>
        public static string DATA_ACCESS_OBJECT_DEFINITIONS_INDEX_ALREADY_SET = "Index property is already set";

        //Video messages
        public static string VIDEO_SOURCE_INFO = "Source Video Information: ";
        /// <summary>
        /// This text is a prefix. A property listing is expected to follow it.
        /// </summary>
        public static string VIDEO_TRANSCODER_PROPERTIES = "Video Transcoder Properties: ";
        /// <summary>
        /// This text is the default FourCC value when none is known.
        /// </summary>
        public static string VIDEO_DEFAULT_FOURCC_SUPPORTED_VALUE = "unknown";
        /// <summary>
        /// This is the transformer text for a missing temp file.
        /// </summary>
        public static string VIDEO_TRANSFORMER_NO_TEMP_FILE = "Temp file not found";
        /// <summary>
        /// This is the transformer text for an unsuccessful status.
        /// </summary>
        public static string VIDEO_TRANSFORMER_STATUS_NOT_SUCCESSFUL = "Transformer status not successful";



        /// <summary>
        /// Log message to indicate signature invalid error.
        /// </summary>
        public static string SIGNATURE_INVALID = "The downloaded executable failed a signature validation check.";

        /// <summary>
        /// Used when an update is not required. Either already up to date, or no available update.
        /// </summary>
        public static string UPDATE_NOT_REQUIRED = "Version does not require an update, or no update available.";

        /// <summary>
        /// Used when a version number changes format, or a new signature is required.
        /// </summary>
        public static string VERSION_INVALID = "The version is not supported or must be manually updated.";

        /// <summary>
        /// No version can be found in the instructions documents that matches the numeric install.
        /// </summary>
        public static string VERSION_NOT_FOUND = "No update instructions found for the currently installed version.";

        /// <summary>
        /// VistaFolders log message when a vista call is attempted on xp machine
        /// </summary>
        public static string VISTA_FOLDER_FUNCTION_CALL_ON_XP = "This call can not be made on an XP machine.";

        /// <summary>
        /// Transcoder-specific details
        /// </summary>
        public static class Transcoder
        {
            //Generating thumbnail failed
            public static int ThumbnailRenderingFailed = 39101;
            /// <summary>
            /// The transcoder ids run in sequence from 39101 to 39128. A new transcoder id should
            /// take the next free number, 39129.
            /// </summary>
            public static int ProfileValidationFailed = 39102;
            /// <summary>
            /// This id is for initialisation failures. TranscoderNotInitialized is a separate id.
            /// </summary>
            public static int InitializeFailed = 39103;

            //GetVideoProperties Method Not Initialized Exception. 
            public static int GetVideoPropertiesNotInitialized = 39104;
            //GetVideoProperties Method NullArgument Exception. 
            public static int GetVideoPropertiesNullFilePath = 39105;
            //Thumbnail width exceeds the source width
            public static int GetThumbnailWidthException = 39106;
            //Thumbnail height exceeds the source height
            public static int GetThumbnailHeightException = 39107;
            //Thumbnail Offset Incorrect
            public static int GetThumbnailOffsetInSecondsException = 39108;
            //Thumbnail height exceeds the source height
            public static int GetThumbnailDesiredHeightException = 39109;
            //Thumbnail FilePath is null
            public static int GetThumbnailFilePathException = 39110;
            //Transcoder not initialized
            public static int TranscoderNotInitialized = 39111;
            //Transcoder Process Already Running
            public static int TranscoderProcessAlreadyRunning = 39112;
            //Transcoding Graph Could not be built
            public static int TranscoderGraphCouldNotBeBuilt = 39113;
            //Transcoding Failed
            public static int TranscodingFailed = 39114;
            //Transcoding exception has occurred
            public static int TranscodingFailedException = 39115;
            //Transcoding global exception has occurred
            public static int TranscodingGlobalException = 39116;
            //Cannot stop Transcoding as the Transcoder is not Running
            public static int TranscoderStopTranscoderNotRunning = 39117;
            //Transcoder Stop exception
            public static int TranscoderStopException = 39118;
            //Transcoder Stop global exception
            public static int TranscoderStopGlobalException = 39119;
            //Unable to get the thumbnail frame of the specified source file
            public static int ThumbnailRenderingGetFrameFailed = 39120;
            //Transcoder get IVideoTranscoderSettings exception
            public static int InternalGetVideoSettingsException = 39121;
            //Transcoder get IVideoTranscoderSettings global exception
            public static int InternalGetVideoSettingsGlobalException = 39122;
            //Save GraphFile exception
            public static int SaveGraphFileException = 39123;
            //Save GraphFile Global exception
            public static int SaveGraphFileGlobalException = 39124;
            //Generating thumbnail failed - Global exception
            public static int ThumbnailRenderingFailedGlobalException = 39125;
            // Acquiring Video service failed
            public static int AcquireVideoTranscoderServiceFailed = 39126;
            // Video transcoder service is already running.
            public static int VideoTranscoderServiceFailed = 39127;
            // Video transcoder service is retried.
            public static int VideoTranscoderRetry = 39128;

        }

        /// <summary>
        /// Media Server-specific details
        /// </summary>
        public static class MediaServer
        {
            // Log ID for HttpInfo messages
            public static int HttpInfo = 39001;

            // Log ID for UnknownError messages
            public static int UnknownError = 39002;

            // Log ID for successfull processing of a request
            public static int SuccessfulResponse = 39200;

            // Log ID for no media source found
            public static int NoMediaSource = 39403;

            // Log ID for Failed Requests (other than no media source found)
            public static int InvalidRequest = 39401;

            // Log ID for Failed writing the resopnse stream
            public static int FailedResponseWrite = 39501;

            // Log ID for when the Http Media Server is running, with its current IP address and port
            public static int ServerRunning = 39701;

            // Log ID for when the Http Media Server is starting, with its IP address and port
            public static int ServerStarting = 39702;

            // Log ID for when the Http Media Server is stopping
            public static int ServerStopping = 39703;


        }

        /// <summary>
        /// All log values pertaining to Mobile Sync
        /// </summary>
        public static class MobileSync
        {
            //Mobile synch install success
            public static int InstallSuccess = 39801;

            // Mobile synch install error 
            public static int InstallError = 39802;

            // Mobile synch install info
            public static int InstallInfo = 39803;

            // Mobile synch loader success
            public static int LoaderSuccess = 39811;

            // Mobile synch loader error
            public static int LoaderError = 39812;

            // Mobile synch loader info
            public static int LoaderInfo = 39813;

            // Mobile synch enabled server
            public static int EnabledServer = 39820;

            // Mobile synch user choice
            public static int UserChoice = 39830;

            // Mobile synch serer setup log
            public static int ServerSetup = 39831;

            // Mobile synch discovery event
            public static int DiscoveryEvent = 39840;

            // Mobile synch discovery error
            public static int DiscoveryError = 19500;
        }
    }
}
