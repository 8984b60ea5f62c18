/*
 * Sets up the device picture sync on top of DestinationResourcesSync, which is built with
 * MediaSource.Pictures. Compatibility also reads the transaction files of the PicturesImport
 * library, so desktop-imported pictures are known to it. The user's optimization choice is
 * inverted into a preserve-quality flag that decides both the sync set and the size calculation.
 * InitializeSizeProvider reads SyncSet, so it relies on InitializeSyncSet having run first.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncProviders.Desktop.Destination;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.Pictures;
using Torrora.Media.Images.Utilities;
using Torrora.Media.Sync.SyncSets;
using Torrora.Media.Sync.SyncSets.Components.Calculator;
using Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize;
using Torrora.Media.Sync.SyncSets.Factory;

namespace Torrora.Media.Sync.SyncProviders.Device
{
	public class DestinationResourcesSyncPicture : DestinationResourcesSync
	{
		/*** ATTRIBUTES ***/
		#region Fields

		private IFolderPath _pictureImportPath;

		#endregion

		/*** CONSTRUCTORS ***/
		#region Contructors and Destructor

		internal DestinationResourcesSyncPicture(IGallaViaInfo device, IRecentInfoCache selectionInfoCache, AccessorCachedTransactionFiles transactionFileCache, SyncEventManager syncEventManager, IFolderPath pictureImportPath, bool userWantsOptimization)
			: base(device, MediaSource.Pictures, selectionInfoCache, transactionFileCache, syncEventManager, userWantsOptimization)
		{
			_pictureImportPath = pictureImportPath;
		}

		#endregion
		/*** METHODS ***/
		#region Methods

		#region Protected methods

		protected override void InitializeCompatibility()
		{
			// The library id is taken for PicturesImport, not Pictures, so the transaction files
			// found belong to the import library.
			IntegerLibraryId libraryId = base.GetLibraryId(MediaSource.PicturesImport);
			// The active file comes first, then any inactive files; with PicturesImport and a
			// non-null import path, the active file path is built from that import path, otherwise
			// from the library id and settings folder alone.
			IEnumerable<ISyncTransactionDataAccess> additionalTransactionFilePaths =
				ImportResourceHelper.GetDesktopImportTransactionFile(TransactionFileCache, MediaSource.PicturesImport,
				                                                     libraryId, null,
				                                                     DestinationResources.GetSettingsFolder(MediaSource.PicturesImport, DriveInfo), _pictureImportPath);
			Compatibility = new FsdsMediaCompatibility(Device.Capability, additionalTransactionFilePaths);
		}

		protected override ITransformBroker GetTransformBroker()
		{
			return new PictureTransformBroker(UserWantsOptimization);
		}

		protected override void InitializeSyncSet(ITransformBroker transformBroker)
		{
			// The broker argument plays no part here; only the optimization flag, inverted, picks
			// the set.
			SyncSet = GetPictureSyncSet(DestinationAssignedPaths, !UserWantsOptimization);
		}

		private ISyncSet GetPictureSyncSet(IDestinationAssignedPaths assignedPaths, bool preserveQuality)
		{
			PictureSyncSetFactory factory = new PictureSyncSetFactory();
			// For example, UserWantsOptimization false gives preserveQuality true and the
			// full-quality set; true gives the compressed set, which also uses the selection cache
			// and a new ImageInfo.
			return preserveQuality ? factory.CreateWithFullQuality(assignedPaths, Device.Capability) :
				factory.CreateWithCompressionOn(assignedPaths, Device.Capability, SelectionInfoCache, new ImageInfo());
		}

		protected override void InitializeSizeProvider()
		{
			SizeOnDiskFactory sizeOnDiskFactory = new SizeOnDiskFactory();
			ISizeOnDiskCalculator sizeOnDiskCalculator = sizeOnDiskFactory.Create(
				DestinationAssignedPaths, new DefaultFileSizeCalculator());

			// The space calculator takes SyncSet and the same inverted optimization flag, so its
			// sizes match the quality mode the sync set was built with.
			SizeProvider = new Destination.DeviceSpaceCalculator(DriveInfo, DestinationContent, SyncSet,
				!UserWantsOptimization, sizeOnDiskCalculator, DestinationAssignedPaths);
			SizeProvider.RegisterEventManager(SyncEventManager);
		}
		
		#endregion

		#endregion
	}
}
