/*
 * Declares a WCF service contract for configuring media sharing with clients that are not devices.
 * It covers settings, per-client enablement, security mode, change notifications, sharing folders
 * and the iTunes XML location. Every operation declares MediaSharingError as its typed fault, so a
 * WCF client sees failures as a FaultException of that type.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// A service that exposes all of the operations necessary to configure and enable the sharing of
    /// media with clients that are others than devices, such as DLNA clients.
    /// </summary>
    [ServiceContract]
    public interface IMediaSharing
    {
        [OperationContract]
        [FaultContract(typeof(MediaSharingError))]
        void UpdateMediaSharing(MediaSharingSettings settings);

        [OperationContract]
        [FaultContract(typeof(MediaSharingError))]
        MediaSharingSettings GetSettings();

        [OperationContract]
        [FaultContract(typeof(MediaSharingError))]
        List<MediaSharingClientInfo> GetClients();

        /// <summary>
        /// Sharing is switched on or off for one client at a time, keyed by its MAC address string.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(MediaSharingError))]
        void SetClientSharing(string macAddress, bool isSharingEnabled);

        [OperationContract]
        [FaultContract(typeof(MediaSharingError))]
        void SetSecurityMode(MediaSharingSecurityMode mode);

        [OperationContract]
        [FaultContract(typeof(MediaSharingError))]
        MediaSharingSecurityMode GetSecurityMode();

        [OperationContract]
        [FaultContract(typeof(MediaSharingError))]
        void InitializeMediaSharing();

        [OperationContract]
        [FaultContract(typeof(MediaSharingError))]
        void NotifyNetworkSettingsChanged();

        [OperationContract]
        [FaultContract(typeof(MediaSharingError))]
        void NotifyMusicSharingOptionChanged();

        /// <summary>
        /// Folders are added for one content type per call, passed as a sequence of path strings.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(MediaSharingError))]
        void AddSharingFolders(
            MediaSharingContentType contentType,
            IEnumerable<string> folderPathsForContent);

        /// <summary>
        /// Only the file location string is passed; the contract does not say how it is validated.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(MediaSharingError))]
        void SetITunesXmlConfiguration(string fileLocation);
    }
}
