namespace Torrora.Media.Sync.SyncEngine
{
    using System;
    using Torrora.Common.Filesystem;
    using Torrora.Common.Filesystem.Stream;
    using Torrora.Common.Filesystem.StreamAbstractions;
    using Torrora.Common.Utilities;
    using Torrora.Media.Device;
    using Torrora.Media.Source;
    using Torrora.Media.Sync.Preferences;
    using Torrora.Media.Sync.SyncNodes;
    using Torrora.Media.Transport;
    using Torrora.Media.Transport.Commands;
    using Torrora.Media.Transport.ConnectionCommands;

    /// <summary>
    /// Used to collect information about a Sync action that is about to happen.
    /// The properties determine how sync decides assignments, commands, and more.
    /// </summary>
    public class SyncContext
    {
        /// <summary>A context whose source is the desktop when the source node is the desktop node.</summary>
        internal SyncContext(INode sourceNode, INode targetNode, MediaSource sourceMediaSource, MediaSource targetMediaSource)
            : this(sourceNode, targetNode, sourceMediaSource, targetMediaSource, sourceNode is IDesktopNode)
        {
        }

        internal SyncContext(INode sourceNode, INode targetNode, MediaSource sourceMediaSource, MediaSource targetMediaSource, bool isSourceDesktop)
        {
            this.SourceNode = sourceNode;
            this.TargetNode = targetNode;
            this.SourceMediaSource = sourceMediaSource;
            this.TargetMediaSource = targetMediaSource;
            this.IsSourceDesktop = isSourceDesktop;
        }

        public INode SourceNode { get; private set; }
        public INode TargetNode { get; private set; }
        public MediaSource SourceMediaSource { get; private set; }
        public MediaSource TargetMediaSource { get; private set; }
        public bool IsSourceDesktop { get; private set; }

        /// <summary>
        /// Determines the media source on the desktop node.
        /// </summary>
        /// <value>
        /// The media source on the desktop node.
        /// </value>
        public MediaSource DesktopMediaSource
        {
            get { return this.IsSourceDesktop ? this.SourceMediaSource : this.TargetMediaSource; }
        }

        public MediaSource DeviceMediaSource
        {
            get { return this.IsSourceDesktop ? this.TargetMediaSource : this.SourceMediaSource; }
        }

        /// <summary>
        /// Determines whether sync is running for this source.
        /// </summary>
        /// <value>
        /// <c>true</c> if sync is running for this source; otherwise, <c>false</c>.
        /// </value>
        public bool IsSyncActiveForSourceMedia
        {
            get
            {
                MediaSource sourceMediaSource = this.SourceMediaSource;
                // Non-music sources are always active; a music source counts only when it is the
                // desktop's active music source.
                return
                    sourceMediaSource != MediaSource.Music && sourceMediaSource != MediaSource.MusicApp ||
                    (this.IsSourceDesktop && this.SourceNode is DesktopNode && ((DesktopNode)this.SourceNode).ActiveMusicSource == this.SourceMediaSource);
            }
        }

        internal IDeviceNode DeviceNode
        {
            get
            {
                IDeviceNode deviceNode = null;
                if(this.TargetNode is IDeviceNode) {
                    deviceNode = this.TargetNode as IDeviceNode;
                }
                // If both nodes were device nodes, the source node would take precedence.
                if(this.SourceNode is IDeviceNode) {
                    deviceNode = this.SourceNode as IDeviceNode;
                }
                return deviceNode;
            }
        }

        internal IDesktopNode DesktopNode {
            get {
                return this.IsSourceDesktop ? (this.SourceNode as IDesktopNode) : (this.TargetNode as IDesktopNode);
            }
        }

        public bool AreSourceAndTargetRegistered()
        {
            return this.SourceNode.IsDataSourceLoaded(this.SourceMediaSource) && this.TargetNode.IsDataSourceLoaded(this.TargetMediaSource);
        }

        public bool AreSourceAndTargetSupported()
        {
            return this.SourceNode.IsDataSourceCreated(this.SourceMediaSource) && this.TargetNode.IsDataSourceCreated(this.TargetMediaSource);
        }

        public bool AreSourceAndTargetActive()
        {
            MediaSource desktoppMediaSource = this.DesktopMediaSource;
            // Same rule as IsSyncActiveForSourceMedia, but checked on the desktop side of the sync
            // in either direction.
            return desktoppMediaSource != MediaSource.Music && desktoppMediaSource != MediaSource.MusicApp || this.DesktopNode.ActiveMusicSource == desktoppMediaSource;
        }

        /// <summary>
        /// Creates a SyncContext that is meant to be used for a Sync Operation.
        /// </summary>
        /// <param name="sourceDataSource">The source data source.</param>
        /// <param name="desktopNode">The desktop node.</param>
        /// <param name="deviceNode">The device node.</param>
        /// <returns> A new SyncContext to be used by calling a sync operation </returns>
        public static SyncContext CreateContextFromMediaSource(MediaSource sourceDataSource, INode desktopNode, INode deviceNode)
        {
            MediaSource targetDataSource;

            // Sources listed under desktop to device make the desktop the source node; device
            // sources make the device the source node.
            switch(sourceDataSource) {
                    // Desktop to Device
                case MediaSource.Music:
                case MediaSource.MusicApp:
                case MediaSource.PicturesSynced:
                case MediaSource.VideosSynced:
                case MediaSource.DocumentsSynced:
                case MediaSource.AcrobatSynced:
                    targetDataSource = deviceNode.GetAssociatedMediaSource(sourceDataSource);
                    return new SyncContext(desktopNode, deviceNode, sourceDataSource, targetDataSource, true);

                    // Device to Desktop
                case MediaSource.MusicSynced:
                case MediaSource.MusicAppSynced:
                case MediaSource.Pictures:
                case MediaSource.Videos:
                    targetDataSource = desktopNode.GetAssociatedMediaSource(sourceDataSource);
                    return new SyncContext(deviceNode, desktopNode, sourceDataSource, targetDataSource, false);

                default:
                    // Any source outside these cases, including a device-synced Pictures or Videos
                    // source, cannot start a sync.
                    throw new InvalidOperationException("Could not create a SyncContext from this Source: " + sourceDataSource);
            }
        }

        /// <summary>
        /// Returns a new SyncContext that is reversed from this one. Source becomes Target. IsSourceDesktop is toggled.
        /// </summary>
        public SyncContext GetReverseContext()
        {
            // The reverse context keeps both nodes and both sources, only swapping their roles.
            return new SyncContext(this.TargetNode, this.SourceNode, this.TargetMediaSource, this.SourceMediaSource, !this.IsSourceDesktop);
        }

        public bool IsOneTimeImport(MediaSource deviceMediaSource)
        {
            // Requires a device node; DeviceNode returns null when neither node is a device, and
            // this line then throws.
            return !this.DeviceNode.IsLinked && !this.DeviceNode.ShouldBlacklistNewDeviceMedia(deviceMediaSource);
        }

        public MediaItemStatusDestination GetFileDestinationStatus(IFullPath path)
        {
            var deviceInfo = this.TargetNode is IDeviceNode ? ((IDeviceNode)this.TargetNode).Device : null;
            if(deviceInfo != null && path is IFilePath) {
                return deviceInfo.Capability.IsSupportedMusicExtension(((IFilePath)path).FileExtension);
            }
            // A target that is not a device, or a path that is not a file, reports NotFound.
            return MediaItemStatusDestination.NotFound;
        }
    }
}
