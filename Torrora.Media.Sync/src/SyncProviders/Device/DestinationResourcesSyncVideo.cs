/*
 * Sets up the device video sync on top of DestinationResourcesSync, which is built with
 * MediaSource.Videos. Compatibility also reads the VideosImport library's transaction files. The
 * transform broker is built from Compatibility's capability, so InitializeCompatibility must have
 * run before GetTransformBroker. The sync set takes that broker together with the device's low and
 * high video bitrates.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.Videos;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncProviders.Desktop.Destination;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Sync.SyncSets.Factory;

namespace Torrora.Media.Sync.SyncProviders.Device
{
	public class DestinationResourcesSyncVideo : DestinationResourcesSync
	{
		/*** ATTRIBUTES ***/
		#region Fields

		private IFolderPath _videoImportPath;

		#endregion

		/*** CONSTRUCTORS ***/
		#region Contructors and Destructor

		internal DestinationResourcesSyncVideo(IGallaViaInfo device, IRecentInfoCache selectionInfoCache, AccessorCachedTransactionFiles transactionFileCache, SyncEventManager syncEventManager, IFolderPath videoImportPath, bool userWantsOptimization)
			: base(device, MediaSource.Videos, selectionInfoCache, transactionFileCache, syncEventManager, userWantsOptimization)
		{
			_videoImportPath = videoImportPath;
		}

		#endregion

		/*** METHODS ***/
		#region Methods

		#region Protected methods

		protected override void InitializeCompatibility()
		{
			// Using the VideosImport library id makes the lookup find the import library's
			// transaction files.
			IntegerLibraryId libraryId = base.GetLibraryId(MediaSource.VideosImport);
			IEnumerable<ISyncTransactionDataAccess> additionalTransactionFilePaths =
				ImportResourceHelper.GetDesktopImportTransactionFile(TransactionFileCache, MediaSource.VideosImport,
																	 libraryId, null,
																	 DestinationResources.GetSettingsFolder(MediaSource.VideosImport, DriveInfo),
																	 _videoImportPath);
			Compatibility = new VideoSyncMediaCompatibility(Device.Capability, additionalTransactionFilePaths);
		}

		protected override ITransformBroker GetTransformBroker()
		{
			// The capability is cast to DeviceCapability, so any other capability type makes this
			// cast throw InvalidCastException.
			return new VideoTransformBroker((DeviceCapability) Compatibility.Capability, UserWantsOptimization);
		}

		protected override void InitializeSyncSet(ITransformBroker transformBroker)
		{
			VideoSyncSetFactory factory = new VideoSyncSetFactory();
			// The bitrate range comes from the device's video settings, so transform targets
			// follow what the device reports.
			SyncSet = factory.Create(DestinationAssignedPaths, Device.Capability, null,
			                         Device.Capability.VideoSettings.LowBitrate, Device.Capability.VideoSettings.HighBitrate,
			                         transformBroker);
		}

		#endregion

		#endregion
	}
}
