/*
 * Contract that other code uses to drive one device's screen: adding and selecting operation tabs,
 * replacing main content, showing embedded dialogs, and taking a view-control session or a global
 * UI lock. It also gives access to the device, its name, its work scheduler and its region
 * managers.
 */
namespace CalneVio.Common.ViewModel
{
    using CalneVio.Common.Dialogs;
    using Microsoft.Practices.Prism.Regions;
    using CalneVio.Services.Common.Scheduler;
    using CalneVio.Services.Device;

    public interface IDeviceViewModel
    {
        void RequestMainContentChange(ApplicationWireframeContentViewModel contentViewModel);

        RegionManager SettingsRegionManager { get; }

        RegionManager DisconnectedRegionManager { get; }

        /// <summary>
        /// Category defaults to Uncategorized when the caller omits it.
        /// </summary>
        void AddDeviceOperationTab(IDeviceOperationTab tab, OperationTabCategory category = OperationTabCategory.Uncategorized);

        void RequestOperationTabSelection(IDeviceOperationTab tab);

        void RequestOperationTabSelection(ApplicationLayoutViewModel tabContent);

        void RequestOperationTabSelection(string id);

        void RequestOperationTabSelection(string id, uint pin);

        IDevice Device { get; }

        /// <summary>
        /// The returned session is IDisposable, so callers end it by disposing it.
        /// </summary>
        IDeviceViewControlSession GetDeviceViewWireFrameControl();

        IWorkScheduler DeviceWorkScheduler { get; }

        string DeviceName { get; }

        void ShowDialog(DesktopEmbeddedViewModelBase dialogViewModel);

        void SelectThisDevice();

        CommandBase ForceReloadDevice { get; set; }

        IGlobalOperationUILock AcquireGlobalOperationUILock(bool showBusyPrompt);
    }
}
