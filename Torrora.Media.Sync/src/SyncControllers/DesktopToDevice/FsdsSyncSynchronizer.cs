namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
	using System.Collections.Generic;
	using Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem;
	using Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem.FsdsSync;
	using Torrora.Media.Sync.SyncProviders;
	using Torrora.Common.Filesystem;
	using Torrora.Media.CommandRunner;
	using Torrora.Media.Format;

	/// <summary>
	/// Implementation of Fsds which acts as the entry point when a sync operation is taking place.
	/// </summary>
	internal class FsdsSyncSynchronizer : FsdsSynchronizer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FsdsSyncSynchronizer" /> class.
		/// </summary>
		/// <param name="sourceProvider">The source provider.</param>
		/// <param name="destinationProvider">The destination provider.</param>
		/// <param name="mediaSource">The media source.</param>
		/// <param name="fileItemComparer">File item comparer.</param>
		/// <param name="commandGeneratorHelper">Command Generation Helper.</param>
		/// <param name="progressDataEventManager">Contains the progress manager for this specific synchronization activity.</param>
		/// <param name="fsdsServiceCoordinator">Object containing all the service creators which allows mocking.</param>
		public FsdsSyncSynchronizer(ISyncSourceProvider sourceProvider, ISyncDestinationProvider destinationProvider, MediaSource mediaSource, IMediaItemComparer fileItemComparer, IFsdsCommandGeneratorHelper commandGeneratorHelper, ProgressDataEventManager progressDataEventManager, FsdsServiceCoordinator fsdsServiceCoordinator)
			: base(sourceProvider, destinationProvider)
		{
			// Each selected list contributes its folder, and the sorter uses these folder paths to
			// order the sync commands.
			IList<IFolderPath> pointerSelectionPaths = new List<IFolderPath>();

			foreach (IFsdsList fsdsList in sourceProvider.Selector.GetSelectedMediaItems<IFsdsList>())
			{
				pointerSelectionPaths.Add(fsdsList.FolderPath);
			}

			FsdsSyncCommandSorter sorter = new FsdsSyncCommandSorter(pointerSelectionPaths);
			// The generator is created in the constructor because the base class reads
			// _commandGenerator in RegisterEventManager and in the sync methods.
			this._commandGenerator = new FsdsSyncCommandGenerator(sourceProvider, destinationProvider, mediaSource, new FileChecksum(), fileItemComparer, commandGeneratorHelper, new SyncCommands(sorter, progressDataEventManager), progressDataEventManager, fsdsServiceCoordinator);
		}
	}
}
