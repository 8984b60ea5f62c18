/*
 * Sets up picture import for the current device and decides which of its files may be imported.
 * When only camera items are shown and the device reports discoverable camera pictures, an item is
 * importable only if it lies under some drive's camera picture folder. Per-device visibility
 * settings live in the "Media" configuration section, keyed by the device PIN. A missing camera
 * setting is given a default and stored on first read.
 */
using Microsoft.Practices.Unity;
using CalneVio.Common.Configuration;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.Pictures;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Desktop;

namespace Torrora.Media.Sync {
    public sealed class PictureImportService : FsdsImportService {
        /// <summary>
        /// Resolves the transaction file cache from the container, so that accessor must already be
        /// registered; the sync API registers it before it resolves the services.
        /// </summary>
        public PictureImportService(IUnityContainer container) : this(container,
            new PictureImportControllerFactory(), container.Resolve<AccessorCachedTransactionFiles>(),
            new PictureImportPathHelper()) {
        }

        internal PictureImportService(IUnityContainer container,
                                      ISyncControllerFactory controller,
                                      AccessorCachedTransactionFiles transactionFileCache,
                                      IImportPathHelper importPathHelper)
            : base(container, controller, transactionFileCache, importPathHelper) {
            // Marks this base-class service as the picture import source and as an import service.
            _mediaSource = MediaSource.PictureImport;
            _isImportService = true;
        }

        /// <summary>
        /// With no device connected, or with the camera-only filter off or not applicable, every
        /// item is accepted; only the filtered case checks the drives.
        /// </summary>
        public override bool IsImportableItem(IFsdsFileItem item) {
            var device = _deviceManager.CurrentDevice;
            if (device == null) {
                return true;
            }

            if (!IsOnlyCameraItemsVisible || !device.AreCameraPicturesDiscoverable) {
                return true;
            }

            // Drives are checked in order, and the first camera folder that is an ancestor of the
            // item's path accepts it.
            foreach (IGallaViaDriveInfo drive in device.Drives) {
                try {
                    var cameraPath = drive.MediaPaths.CameraPictureFolderPath;
                    if (Torrora.Common.Filesystem.FolderPath.IsAncestor(item.FilePath, cameraPath)) {
                        return true;
                    }
                } catch (Torrora.Common.Filesystem.DriveNotReadyException) {
                    // cannot read drive, the item may still lie on another drive.
                }
            }

            // A drive that was not ready only skips that drive, so an item under no readable
            // drive's camera folder is rejected.
            return false;
        }

        public override void InitializeServiceEnabledSetting() {
            // The picture-import enabled key is set up before the base class runs its own
            // initialization.
            InitializeServiceEnabledSetting("IsPictureImportEnabled");
            base.InitializeServiceEnabledSetting();
        }

        protected override void InitalizeOnlyCameraItemsVisibleSettings() {
            IGallaViaInfo device = _deviceManager.CurrentDevice;
            if (device != null) {
                const bool defaultValue = true;
                bool? value = SimpleConfiguration.GetDeviceSetting<bool?>(_container, "Media",
                                                                          device.Pin.ToString(),
                                                                          "IsOnlyCameraPicturesVisible");
                if (!value.HasValue) {
                    // With no stored value, a device with discoverable camera pictures gets true
                    // and any other device gets false. The result is committed at once, so later
                    // reads find a stored value.
                    IsOnlyCameraItemsVisible = device.AreCameraPicturesDiscoverable ? defaultValue : false;
                    SetOnlyCameraItemsVisibleSettings(IsOnlyCameraItemsVisible);
                } else {
                    IsOnlyCameraItemsVisible = value.Value;
                }
            }
        }

        protected override void SetOnlyCameraItemsVisibleSettings(bool value) {
            // Uses the current device's PIN as the setting key, so a device must be connected when
            // this is called.
            SimpleConfiguration.CommitDeviceSetting(_container, "Media", _deviceManager.CurrentDevice.Pin.ToString(),
                                                    "IsOnlyCameraPicturesVisible", value);
        }

        protected override void InitializeManagedItemsVisibleSettings() {
            var device = _deviceManager.CurrentDevice;
            if (device != null) {
                const bool defaultValue = false;
                bool? value = SimpleConfiguration.GetDeviceSetting<bool?>(_container, "Media",
                                                                          device.Pin.ToString(),
                                                                          "IsPicturesManagedVisible");
                // A missing managed-items setting falls back to false but, unlike the camera
                // setting, is not written back.
                IsManagedItemsVisible = !value.HasValue ? defaultValue : value.Value;
            }
        }

        protected override void SetManagedItemsVisibleSettings(bool value) {
            SimpleConfiguration.CommitDeviceSetting(_container, "Media", _deviceManager.CurrentDevice.Pin.ToString(),
                                                    "IsPicturesManagedVisible", value);
        }

        protected override DestinationResources GetDestinationResources(MediaSource mediaSource,
                                                                        IGallaViaInfo gallaViaInfo) {
            // Combines the shared selection, transaction and event state with this service's
            // import path and optimization setting.
            return new DestinationResourcesImportPicture(gallaViaInfo, _selectionInfoCache, _transactionFileCache,
                                                         _syncEventManager, ImportPath,
                                                         GetOptimizationSetting());
        }
    }
}
