/*
 * Forwards each media-sharing operation to a helper process over a WCF named-pipe channel on the
 * local machine. Every public method wraps its one channel call in a lambda and hands it to
 * RunOnChannelFactory. Void operations go through an overload that adapts them to the generic one.
 * FaultException<MediaSharingError> and CommunicationException are logged and rethrown as
 * MediaSharingException, while a channel that cannot be obtained makes the call a silent no-op.
 * Nothing is cached between calls.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using CalneVio.Common.Utils;

namespace Torrora.Media.Sync.MobileMediaSync
{
    /// <summary>
    /// Interacts with communication channel to connect with the Media IPC Helper process to get and set wireless settings.
    /// </summary>
    internal class MediaSharingClient : IMediaSharing
    {
        /// <summary>
        /// Shape of an operation that returns a value from the channel;
        /// RunOnChannelFactory&lt;T&gt; runs it and passes its result back to the caller.
        /// </summary>
        private delegate T ChannelFactoryMethodWithReturn<T>(IWifiServerChannel channel);

        /// <summary>
        /// Shape of an operation with no result; it is adapted to the generic form at the bottom of
        /// the class.
        /// </summary>
        private delegate void VoidChannelFactoryMethod(IWifiServerChannel channel);

        public void UpdateMediaSharing(MediaSharingSettings settings)
        {
            RunOnChannelFactory(channel => {
                                    channel.UpdateMediaSharing(settings);
                                });
        }

        public MediaSharingSettings GetSettings()
        {
            return RunOnChannelFactory(channel => channel.GetSettings());
        }

        public List<MediaSharingClientInfo> GetClients()
        {
            return RunOnChannelFactory(channel => channel.GetClients());
        }

        public void SetClientSharing(string macAddress, bool isSharingEnabled)
        {
            RunOnChannelFactory(channel => { channel.SetClientSharing(macAddress, isSharingEnabled); });
        }

        public void SetSecurityMode(MediaSharingSecurityMode mode)
        {
            RunOnChannelFactory(channel => { channel.SetSecurityMode(mode); });
        }

        public MediaSharingSecurityMode GetSecurityMode()
        {
            return RunOnChannelFactory(channel => channel.GetSecurityMode());
        }

        public void InitializeMediaSharing()
        {
            RunOnChannelFactory(channel => { channel.InitializeMediaSharing(); });
        }

        public void NotifyNetworkSettingsChanged()
        {
            RunOnChannelFactory(channel => { channel.NotifyNetworkSettingsChanged(); });
        }

        public void NotifyMusicSharingOptionChanged()
        {
            RunOnChannelFactory(channel => { channel.NotifyMusicSharingOptionChanged(); });
        }

        public void AddSharingFolders(MediaSharingContentType contentType, IEnumerable<string> folderPathsForContent)
        {
            RunOnChannelFactory(channel => { channel.AddSharingFolders(contentType, folderPathsForContent); });
        }

        public void SetITunesXmlConfiguration(string fileLocation)
        {
            RunOnChannelFactory(channel => { channel.SetITunesXmlConfiguration(fileLocation); });
        }

        /// <summary>
        /// Opens and disposes a new channel factory for every call. If TryGetChannel fails, the
        /// action is never run and default(T) comes back: null for GetSettings and GetClients, the
        /// zero value for GetSecurityMode.
        /// </summary>
        private static T RunOnChannelFactory<T>(ChannelFactoryMethodWithReturn<T> action)
        {
            try
            {
                using (var factory = new ChannelFactoryClient<IWifiServerChannel>("net.pipe://localhost/CalneVioHelper.MediaServer"))
                {
                    IWifiServerChannel channel;
                    if (factory.TryGetChannel(out channel))
                        return action(channel);
                }
            }
            catch (FaultException<MediaSharingError> ex)
            {
                // FaultException<T> derives from CommunicationException, so this handler must stay
                // ahead of the general one to be reached.
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_GENERAL_ERROR);
                throw new MediaSharingException(ex);
            }
            catch (CommunicationException ex)
            {
                // Only these two exception types are wrapped; any other exception from the channel
                // or factory passes through unchanged.
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_GENERAL_ERROR);
                throw new MediaSharingException(ex);
            }

            // Reached only when no channel could be obtained.
            return default(T);
        }

        private static void RunOnChannelFactory(VoidChannelFactoryMethod action)
        {
            // The true is a throwaway result; a void operation on an unavailable channel simply
            // does nothing and raises no error.
            RunOnChannelFactory<bool>(channel => {
                                          action(channel);
                                          return true;
                                      });
        }
    }
}
