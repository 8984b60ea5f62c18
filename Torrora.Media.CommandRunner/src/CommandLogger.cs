/*
 * Turns the outcome of one data command into a single log line. The friendly names of both
 * locations are looked up first, and some thumbnail and cover-image transfers are dropped without
 * logging. The status message then picks the text and the log id: the listed outcomes go to the
 * file-copy id, and any other status goes to the general-error id.
 */
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.CommandRunner
{
    internal static class CommandLogger
    {
        /// <summary>
        /// Success and FileAlreadyExists name both locations, while DeleteComplete and
        /// CleanupComplete name only location A.
        /// </summary>
        internal static void LogCommandExecuteResult(DataCommand command, IDataTransportStatus status)
        {

            var message = string.Empty;
            var locationA = GetFriendlyName(command, LocationParam.LocationA);
            var locationB = GetFriendlyName(command, LocationParam.LocationB);

            // This is a case-sensitive substring match, so a name such as "n/a" never triggers the
            // skip.
            if (locationA.Contains(@".bbthumbs") || locationB.Contains("folder.jpg"))
            {
                return;
            }

            if (status.Message == DataTransportStatus.StatusMessage.Success)
            {
                message = string.Format("Copied: {0} to {1}", locationA, locationB);
            }
            else if (status.Message == DataTransportStatus.StatusMessage.FileAlreadyExists)
            {
                message = string.Format("FileAlreadyExists: {0} to {1}", locationA, locationB);
            }
            else if (status.Message == DataTransportStatus.StatusMessage.DeleteComplete)
            {
                message = string.Format("Deletion complete: {0}", locationA);
            }
            else if (status.Message == DataTransportStatus.StatusMessage.CleanupComplete)
            {
                message = string.Format("Cleanup complete: {0}", locationA);
            }
            else
            {
                // The return after this write keeps an unlisted status from also being written
                // under the file-copy id below.
                message = string.Format("{0} received for command with location A: {1} and location B: {2}"
                    , status.Message.ToString()
                    , locationA
                    , locationB);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_GENERAL_ERROR, message);
                return;
            }


            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY, message);
        }

        /// <summary>
        /// If reading FriendlyName throws NotSupportedException, or the enum value is not listed,
        /// the result is "n/a".
        /// </summary>
        private static string GetFriendlyName(DataCommand command, LocationParam locationParam)
        {
            try
            {
                switch (locationParam)
                {
                    case LocationParam.LocationA:
                        return command.LocationA.FriendlyName;
                    case LocationParam.LocationB:
                        return command.LocationB.FriendlyName;
                }
            }
            catch(System.NotSupportedException){}

            return "n/a";
        }

        private enum LocationParam
        {
            LocationA,
            LocationB
        }

    }
}
