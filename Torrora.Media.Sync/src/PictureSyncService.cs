/*
 * Picture-specific sync service built on the FsdsSyncService hooks. At startup it creates and
 * loads the picture selection cache, saves it when a refresh completes, and passes it into
 * destination resources. At stop it commits the picture library's folder session. The optimization
 * setting is held inverted in _preservePictureQuality and persisted per device whenever it is set.
 * That setting decides whether CreateSynchronizer builds a picture transformer. File items are
 * offered for sync only if they pass both the device capability filter and the controller's
 * compatibility check.
 */
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using Torrora.Application.Utilities;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.DataAccess;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Source;
using Torrora.Media.Source.Pictures;
using Torrora.Media.Transport;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.Pictures;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Device;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;
using CalneVio.Common.Configuration;

namespace Torrora.Media.Sync
{	
    public sealed class PictureSyncService : FsdsSyncService
    {
        /// <summary>
        /// This holds the inverse of the optimization setting. While it keeps its default of false,
        /// GetOptimizationSetting reports true, so optimization is on until a setting is applied.
        /// </summary>
        private bool _preservePictureQuality;
        private AccessorFactoryRecentInfoCache _recentInfoAccessorFactory;
        
        /// <summary>
        /// Resolves both caches from the container and creates the picture controller factory and
        /// import path helper. The internal constructor lets these be supplied directly instead.
        /// </summary>
        public PictureSyncService(IUnityContainer  container)
            : this(container, new PictureSyncControllerFactory(), container.Resolve<AccessorCachedTransactionFiles>(), container.Resolve<AccessorFactoryRecentInfoCache>(), new PictureImportPathHelper())
        { }

        internal PictureSyncService(IUnityContainer container, ISyncControllerFactory controller,
            AccessorCachedTransactionFiles transactionFileCache, AccessorFactoryRecentInfoCache recentInfoAccessorFactory, PictureImportPathHelper importPathHelper)
            : base(container, controller, transactionFileCache, importPathHelper)
        {
            _mediaSource = MediaSource.Picture;
            _recentInfoAccessorFactory = recentInfoAccessorFactory;
        }

        /// <summary>
        /// Only items last seen as SupportedAndRequiresConversion are checked again, against the
        /// destination's compatibility: an incompatible item becomes UnsupportedFormat. Any other
        /// status, or a missing controller proxy, returns LastKnownStatus unchanged.
        /// </summary>
        public override MediaItemStatus IsItemSupportedForSync(IFsdsFileItem fileItem)
        {
            FsdsSyncProxy controllerProxy = ControllerProxy;

            if (controllerProxy != null)
            {
                IContentCompatibility compatibility = controllerProxy.DestinationProvider.Compatibility;

                if (fileItem.LastKnownStatus == MediaItemStatus.SupportedAndRequiresConversion)
                {
                    if (compatibility.IsCompatible(fileItem) == false)
                    {
                        return MediaItemStatus.UnsupportedFormat;                   
                    }
                    else
                    {
                        return MediaItemStatus.SupportedAndRequiresConversion;
                    }
                }
            }
            return fileItem.LastKnownStatus;
        }

        public override TransformRequired IsTransformRequired(IFsdsFileItem fileItem)
        {
            // Delegates to the broker that RefreshTransformBroker last created.
            return _transformBroker.IsTransformRequired(fileItem.Id, fileItem.FilePath, false);
        }

        /// <summary>
        /// The cache is keyed by file item id. OnRefreshComplete saves it and
        /// GetDestinationResources hands it on, so both rely on it being assigned and loaded here.
        /// </summary>
        protected override void BeforeStartup()
        {
            _selectionInfoCache = _recentInfoAccessorFactory.GetRecentInfoCache<IntegerFsdsFileItemId, PictureSelectionInfo>(InfoType.PictureSelection);


            _selectionInfoCache.Load();
        }

        /// <summary>
        /// Commits the folder library session only when the active data source holds a
        /// PictureLibrary. A null at any step skips the commit.
        /// </summary>
        protected override void BeforeStop()
        {
            DataSource dataSource = ActiveDataSource;

            if(dataSource != null)
            {
                PictureLibrary library = dataSource.Library as PictureLibrary;

                if(library != null)
                {
                    IFolderLibrarySession session = library.FolderLibrarySession;

                    if(session != null)
                    {
                        session.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// With optimization on, the transformer is sized from the device's primary screen
        /// dimensions and scaled-bitmap support. With it off, the command generator helper gets a
        /// null transformer.
        /// </summary>
        protected override ISynchronizer CreateSynchronizer()
        {
            IFileTransformer transformer = null;
            
            if (GetOptimizationSetting())
            {
                var capability = this.ControllerProxy.DestinationProvider.Compatibility.Capability;
                transformer = new PictureTransformer(capability.PrimaryScreenDimensions, capability.IsScaledBitmapSupported);
            }

            var commandGeneratorHelper = new PictureCommandGeneratorHelper(_transformBroker, transformer);

            // The coordinator is resolved by this service's type through the container's
            // IBBMusicSyncAPI.
            FsdsServiceCoordinator fsdsCoordinator = _container.Resolve<IBBMusicSyncAPI>().GetFsdsServiceCoordinator<PictureSyncService>();

            return ControllerProxy.CreateSynchronizer(commandGeneratorHelper, fsdsCoordinator);
        }
        
        protected override bool GetOptimizationSetting()
        {
            return !_preservePictureQuality;
        }

        public override void InitializeServiceEnabledSetting()
        {
            InitializeServiceEnabledSetting("IsPictureSyncEnabled");
        }

        /// <summary>
        /// If there is no current device, nothing changes. A device that cannot optimize pictures
        /// is forced off. Otherwise the stored per-device value is used. When there is none, the
        /// registry's preserve flag is used inverted, so preserve = true means optimization off.
        /// SetOptimizationSetting then stores that result under the same device key, so later calls
        /// read the stored value.
        /// </summary>
        protected override void InitializeOptimizationSetting()
        {
            IGallaViaInfo gallaViaInfo = _deviceManager.CurrentDevice;

            if (gallaViaInfo != null)
            {
                if (gallaViaInfo.Capability.IsPictureOptimizationSupported == false)
                {
                    SetOptimizationSetting(false);
                }
                else
                {
                    bool? optimizationValue = SimpleConfiguration.GetDeviceSetting<bool?>(_container, "Media", gallaViaInfo.Pin.ToString(), "IsPictureOptimizationOn", null);

                    if(optimizationValue == null)
                    {
                        // This is for device specific migration.
                        bool preserve = RegistryManagerMediaSync.GetPreservePictureQuality();
                        SetOptimizationSetting(!preserve);
                    }
                    else
                    {
                        SetOptimizationSetting((bool)optimizationValue);
                    }
                }
            }
        }

        /// <summary>
        /// The cache is saved before the base completion handling runs.
        /// </summary>
        protected override void OnRefreshComplete()
        {
            // save cached size and transfer settings
            _selectionInfoCache.Save();
            
            base.OnRefreshComplete();
        }

        /// <summary>
        /// The import folder is resolved for this specific device, and the current optimization
        /// flag is passed on to the destination.
        /// </summary>
        protected override DestinationResources GetDestinationResources(MediaSource mediaSource, IGallaViaInfo gallaViaInfo)
        {
            IFolderPath folderPath = _importPathHelper.GetImportPath(_container, gallaViaInfo);

            return new DestinationResourcesSyncPicture(gallaViaInfo, _selectionInfoCache, _transactionFileCache, _syncEventManager, folderPath, GetOptimizationSetting());
        }

        /// <summary>
        /// Replaces the broker used by IsTransformRequired and CreateSynchronizer, built from
        /// IsOptimizationOn.
        /// </summary>
        protected override void RefreshTransformBroker()
        {
            _transformBroker = new PictureTransformBroker(IsOptimizationOn);
        }

        /// <summary>
        /// Requires a current device, because its Pin keys the stored setting. The configuration is
        /// saved right away instead of waiting for a later save.
        /// </summary>
        protected override void SetOptimizationSetting(bool value)
        {
            _preservePictureQuality = !value;

            // This setting is saved immediately for the sake of crash recovery
            SimpleConfiguration.CommitDeviceSetting(_container, "Media", _deviceManager.CurrentDevice.Pin.ToString(), "IsPictureOptimizationOn", value);
            
            SimpleConfiguration.SaveConfiguration(_container);
        }

        /// <summary>
        /// Applies two filters: items the device capability supports, then items the controller
        /// proxy finds compatible. The result is an empty list when there is no proxy or no
        /// capability.
        /// </summary>
        public override IList<IFsdsFileItem> GetFileItems(IFsdsList list)
        {
            IList<IFsdsFileItem> items = new List<IFsdsFileItem>();
            
            SyncControllerProxy controllerProxy = ControllerProxy;

            if (controllerProxy != null)
            {
                DeviceCapability deviceCapability = this.GetDeviceCapability();
                if (deviceCapability != null)
                {
                    IList<IFsdsFileItem> supportItems = FsdsFilteredFileItems.GetSupportedFileItems(list, deviceCapability);

                    foreach (IFsdsFileItem item in supportItems)
                    {
                        if (controllerProxy.IsCompatible(item))
                        {
                            items.Add(item);
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Releases the references to both caches before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _recentInfoAccessorFactory = null;
                _selectionInfoCache = null;
            }

            base.Dispose(disposing);
        }
    }
}
