/*
 * Writes sync diagnostics to the FENRETO log. Before a sync it records the autofill setting,
 * whether the selected music fits, the available space, and the device name and PIN; after a sync
 * it lists each untransferred file. All members are static and share no state. An IOException
 * while logging untransferred files is caught and recorded on the SyncResult as a device IO
 * failure instead of being propagated.
 */
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner;
using Torrora.Media.Device;
using Torrora.Media.Transport;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source
{
    /// <summary>
    /// Logger for the DesktopMediaSync process.
    /// </summary>
    internal static class DesktopSyncLogger
    {
        internal static void PerformAllPreSynchronizationLogging(SyncInfo info, IGallaViaInfo device, IMediaSelector selector, bool bSelectectedMusicFits)
        {
            IGallaViaDriveInfo driveInfo = device.CurrentDrive;

            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_PRE_SESSION_INFO, string.Format("Autofill: {0}", info.Autofill));
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_PRE_SESSION_INFO, string.Format("SelectectedMusicFits: {0}", bSelectectedMusicFits));

            LogAvailableSpace(driveInfo);

            LogDevice(device.ModelName, device.Pin);

            RegistryManager.GetUberDebugSetting();
        }

        internal static void LogDataTransportException(DataTransportException e)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_SYNCH_INTERRUPTED_ERROR, LogConstants.LOG_MSG_SYNC_INTERRUPTED_ERROR + " " + e.Message);
        }

        internal static void PerformAllPostSynchronizationLogging(SyncInfo info, SyncResult result,
            IGallaViaInfo device, IMediaSelector selector, IDataTransportStatus status)
        {
            try
            {
                //log untransferred files
                if (result.UnTransferredFiles.Count > 0)
                {
                    LogUnsupportedFiles(result);
                }
            }
            catch (System.IO.IOException e)
            {
                // The IO failure is reported back through the result as well as logged, so callers
                // see the interruption.
                result.ErrorSyncInterruptedMsg = DataTransportStatus.StatusMessage.FailedDeviceIOError;
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_SYNCH_DEVICE_IO_ERROR,
                    LogConstants.LOG_MSG_SYNC_INTERRUPTED_ERROR + e.Message);
            }
        }

        internal static void LogAvailableSpace(IDriveInfo drive)
        {
            // Reserved space is subtracted from free space: 1000 free and 200 reserved logs 800,
            // and the value is negative when reserved exceeds free.
            long finalSize = drive.FreeSpace - drive.ReservedSpace;

            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_AVAILABLE_SPACE, string.Format("Available Space: {0}", finalSize));
        }

        private static void LogUnsupportedFiles(SyncResult sr)
        {
            foreach (UnTransferredFile file in sr.UnTransferredFiles)
            {
                string path = file.FilePath.OriginalPath;
                
                // File-not-found entries leave out the reason code; every other reason is written
                // into the message before the path.
                if (file.UntransferredReason == MediaItemStatus.ErrorFileNotFound)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UNSUPPORTED_FILES,
                       LogConstants.LOG_MSG_SYNC_FILE_NOT_FOUND + path + ", Title: \"" + file.Title + "\"");
                }
                else
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UNSUPPORTED_FILES,
                       LogConstants.LOG_MSG_SYNC_UNSUPPORTED_FILE + file.UntransferredReason + ", " + path + ", Title: \"" + file.Title + "\"");
                }
            }
        }

        private static void LogDevice(string deviceName, uint pin)
        {
            string message = GetDeviceMessage(deviceName, pin);

            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DEVICE_INFO, message);
        }

        private static string GetDeviceMessage(string deviceName, uint pin)
        {
            string retVal = deviceName;
            // "X2" gives upper-case hex with at least two digits, so PIN 5 becomes "05" and PIN
            // 0x1A2B becomes "1A2B".
            string tempPin = pin.ToString("X2");

            // A name that already contains "(" followed by the PIN is cut before its last "(" and
            // the space ahead of it. For example, "Runner (1A2B)" with PIN 0x1A2B becomes
            // "Runner", so the PIN does not appear twice in the message.
            if(deviceName.Contains(string.Format("{0}{1}", '(', tempPin)))
            {
                retVal = deviceName.Substring(0, deviceName.LastIndexOf('(') - 1);
            }

            retVal = string.Format("Syncing... Device name: {0}; PIN: {1}", retVal, tempPin);

            return retVal;
        }
    }
}
