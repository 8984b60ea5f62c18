using System.Windows;
using Microsoft.Practices.Unity;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Interfaces;
using CalneVio.Shell.Resources;
using CalneVio.Shell.Views;

namespace CalneVio.Shell.Model
{
    /// <summary>
    /// Answers the device layer's questions to the user (DesktopServicesDevice's file system service and loaders, CalneVio.AddinSync's add-ins): whether
    /// to take a device out of MTP mode into USB mass storage, and the notice that the device's content protection
    /// (encryption) is on. Dialogs go through the DialogMessageNotifier, which shows them on the main window's thread.
    /// </summary>
    internal class DeviceEventHandler : IDeviceEventHandler
    {
        private readonly IUnityContainer _container;

        /// <param name="window">The main window; the notifier's handler already owns the dialogs by it.</param>
        public DeviceEventHandler(MainWindow window, IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// True when the user agrees to the switch; context names the operation that needs the mass storage volume.
        /// </summary>
        public bool MtpActiveForceUsbMassStorage(object device, string context)
        {
            var viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo)
            {
                Image = "/CalneVio;Component/Resources/warning.png",
                Title = Language.MtpSwitchHeader,
                MessageText = Language.DeviceMtpModeActiveHeader,
                ExplanationText = string.IsNullOrEmpty(context)
                                      ? Language.DeviceMtpModeActivePromptNoClose
                                      : string.Format(Language.DeviceMtpModeActivePromptWithClose, context)
            };
            return _container.Resolve<DialogMessageNotifier>().RaiseDesktopMessageBox(viewModel) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Content protection switched on: the user is told once it happens; switching off needs no notice.
        /// </summary>
        public void DeviceContentProtectionEvent(object device, bool enabled)
        {
            if (!enabled)
            {
                return;
            }

            var viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK)
            {
                Image = "/CalneVio;Component/Resources/info.png",
                Title = Language.ProductName,
                MessageText = Language.DeviceEncryptionEnabled
            };
            _container.Resolve<DialogMessageNotifier>().RaiseDesktopMessageBoxAsync(viewModel);
        }
    }
}
