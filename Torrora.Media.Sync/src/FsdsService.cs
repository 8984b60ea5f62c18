using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Practices.Unity;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.FileSystem;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;
using Torrora.Media.Source;

namespace Torrora.Media.Sync
{
	/// <summary>
	/// Base class for all services dealing with folder and desktop sync services.
	/// </summary>
	public abstract class FsdsService : SyncService, IFsdsService
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="FsdsService"/> class.
		/// </summary>
		protected FsdsService(IUnityContainer container, ISyncControllerFactory controller, AccessorCachedTransactionFiles transactionFileCache, IImportPathHelper importPathHelper)
			: base(container, controller, transactionFileCache)
		{
			_importPathHelper = importPathHelper;
		}

		#endregion

		#region Events

		/// <summary>
		/// Event expiration handler class meant to signal that one or more file items have new info.
		/// Both source and destination providers are handled.
		/// </summary>
		public event EventHandler<FileItemInfoUpdatedEventArgs> FileItemInfoUpdated
		{
			// With no updater assigned, subscriptions are silently dropped rather than queued, so
			// handlers added before the updater exists never fire.
			add
			{
				if (_fileItemInfoUpdater != null)
				{
					_fileItemInfoUpdater.InfoUpdatedEvent += value;
				}
			}
			remove
			{
				if (_fileItemInfoUpdater != null)
				{
					_fileItemInfoUpdater.InfoUpdatedEvent -= value;
				}
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Determines whether the specified file item is supported for sync.
		/// </summary>
		/// <param name="fileItem">The file item.</param>
		public abstract MediaItemStatus IsItemSupportedForSync(IFsdsFileItem fileItem);

		/// <summary>
		/// Gets all the lists that can hold a file item.
		/// </summary>
		public virtual IList<IFsdsList> GetLists()
		{
			DataSource dataSource = ActiveDataSource;
			if (dataSource != null)
			{
				IFsdsLibrary library = dataSource.Library as IFsdsLibrary;
				if (library != null)
				{
					// Lists come only from a library that implements IFsdsLibrary; any other
					// library, or no active data source, yields an empty list instead of null.
					return FsdsFilteredFileItems.GetAllLists(library, GetDeviceCapability());
				}
			}
			return new List<IFsdsList>();
		}

		/// <summary>
		/// Deletes the selected media item
		/// </summary>
		/// <param name="item"></param>
		public void DeleteMediaItem(IFsdsFileItem item)
		{
			ISyncController controller = Controller;
			if (controller != null)
			{
				// Reads Controller a second time instead of using the local copy, so a controller
				// swapped between the two reads is the one whose proxy is used.
				SyncControllerProxy proxy = Controller.Proxy;
				if (proxy != null)
				{
					// Without a controller or proxy the delete is skipped with no error or return
					// value to tell the caller.
					proxy.DeleteMediaItem(item);
				}
			}
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// Gets the optimization setting.
		/// </summary>
		protected abstract override bool GetOptimizationSetting();

		/// <summary>
		/// Sets the optimization setting.
		/// </summary>
		protected abstract override void SetOptimizationSetting(bool value);

		/// <summary>
		/// Creates and returns a synchronizer object.
		/// </summary>
		protected abstract override ISynchronizer CreateSynchronizer();

		/// <summary>
		/// Creates the source provider.
		/// </summary>
		protected abstract override ISyncSourceProvider CreateSourceProvider(
			DataSource dataSource, SupportedTypes supportedTypes);
		#endregion

		#region Member Variables
		/// <summary>
		/// Stays null unless a derived class assigns it, which turns the FileItemInfoUpdated
		/// accessors into no-ops.
		/// </summary>
		protected IFileItemInfoUpdater _fileItemInfoUpdater;
		protected IImportPathHelper _importPathHelper;
		#endregion
	}
}
