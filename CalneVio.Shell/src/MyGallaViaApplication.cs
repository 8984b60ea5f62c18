using System.Collections.Generic;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Shell.Resources;
using CalneVio.Shell.ViewModel;
using CalneVio.Shell.Views;

namespace CalneVio.Shell
{
    /// <summary>
    /// The Shell's own module "CalneVio.Shell.MyGallaVia" (added by the Bootstrapper after the device manager and policy
    /// manager modules): it builds the device controller MyGallaViaViewModel, which registers itself in the container,
    /// puts the device's summary screen into the main navigation and shows it, and adds the device's General page to the device
    /// options.
    /// </summary>
    public class MyGallaViaApplication : ApplicationBase
    {
        private MyGallaViaViewModel _viewModel;

        public MyGallaViaApplication(IRegionManager regionManager, IUnityContainer unityContainer)
            : base(regionManager, unityContainer)
        {
        }

        public override void InitializeApplication()
        {
            _viewModel = new MyGallaViaViewModel();
            _viewModel.ViewSource = new MyGallaViaView { DataContext = _viewModel };

            MainWindowViewModel mainWindowViewModel = UnityContainer.Resolve<MainWindowViewModel>();
            mainWindowViewModel.AddNavigationItem(_viewModel.ShowSummaryViewCommand);

            // The main window starts on the device's summary screen.
            mainWindowViewModel.CurrentNavigationItem = _viewModel.ShowSummaryViewCommand;
            _viewModel.ShowSummaryViewCommand.NavigationCommand.Command.Execute(null);

            InternalCommands.EnlistDeviceOptionsCommand.RegisterCommand(new DelegateCommand<List<PropertySheetViewModel>>(EnlistDeviceOptions));
        }

        /// <summary>
        /// The options window asks every module for its pages; the General page is for the current device.
        /// </summary>
        private void EnlistDeviceOptions(List<PropertySheetViewModel> propertySheets)
        {
            IDevice device = _viewModel.CurrentDevice;
            if (device == null)
            {
                return;
            }

            var options = new GeneralOptionsViewModel(device, _viewModel);
            propertySheets.Add(new PropertySheetViewModel(Language.General, new GeneralOptionsView { DataContext = options }, PropertySheetId.DeviceOptions));
        }
    }
}
