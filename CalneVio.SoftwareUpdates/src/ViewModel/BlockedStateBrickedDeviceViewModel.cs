/*
 * Supplies the content of a blocked view for a device that could not be loaded: a fixed title, an
 * explanation built from resource strings, the device itself, and two commands. The caller
 * supplies the unbrick command, while the retry command is built here.
 */
using System.Windows.Input;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.SoftwareUpdates.Resources;
using Microsoft.Practices.Unity;
using CalneVio.Services.Interfaces;
namespace CalneVio.SoftwareUpdates.ViewModel
{
    public class BlockedStateBrickedDeviceViewModel : ApplicationContentViewModel
    {
        protected string _warningText;
        protected string _explanationText;

        public BlockedStateBrickedDeviceViewModel(IDevice _device, ICommand unbrickCommand)
        {
            _warningText = Language.BrickedDeviceTitle;
            _explanationText = string.Format(Language.BrickedDeviceDescription, Common.Resources.Language.BBDesktopSoftware10);
            CurrentDevice = _device;

            UnBrickCommand = unbrickCommand;
            // Resolves the device manager from the module's resolver each time it runs, not once
            // at construction, then asks it to reconnect CurrentDevice; it has no can-execute
            // predicate, so it is always enabled.
            RetryConnectionCommand = new CommandBase(
                p =>
                {
                    // ask the device manager to reconnect the device that could not be loaded
                    var _work = Microsoft.Practices.Unity.UnityContainerExtensions.Resolve<IDesktopDeviceManager>(SoftwareUpdatesAndBrickedDeviceRecovery.Resolver);
                    _work.RequestBrickedDeviceReconnection(CurrentDevice);
                });
        }

        public IDevice CurrentDevice { get; private set; }

        public virtual string WarningText
        {
            get { return _warningText; }
        }

        public string ExplanationText
        {
            get { return _explanationText; }
        }

        public ICommand UnBrickCommand { get; private set; }

        public ICommand RetryConnectionCommand { get; private set; }
    }
}
