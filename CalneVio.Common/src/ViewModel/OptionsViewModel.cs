/*
 * Backs an options dialog built from a list of property sheets. The constructor picks the tab to
 * open first and builds OK and Cancel commands. Both commands capture the configuration service
 * and configuration event, resolved once from the application container. OK refuses to save while
 * any sheet's view model is invalid. Otherwise both commands finish the configuration change,
 * announce it and pass it on to the device options commands.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using CalneVio.Common.Commands;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Events;
using CalneVio.Services.Configuration;

namespace CalneVio.Common.ViewModel
{
    public class OptionsViewModel : ViewModelBase
    {
        public OptionsViewModel(List<PropertySheetViewModel> optionSource, PropertySheetId defaultTabId)
        {
            Validate.ParamNotNull(optionSource, "optionSource");
            this.OptionSource = optionSource;

            this.SetDefaultTab(defaultTabId);

            var unityContainer = DesktopApplication.Resolver;
            var configService = unityContainer.Resolve<ConfigurationService>();
            var configEvent = unityContainer.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>();
            this.OkCommand = new CommandBase(arg =>
                {
                    // Only sheets whose Content is a ViewModelBase are checked, and the first
                    // invalid one stops the scan.
                    var hasInvalidContent = false;
                    foreach (var propertySheetVM in OptionSource)
                    {
                        if (propertySheetVM.Content != null && propertySheetVM.Content is ViewModelBase)
                        {
                            var viewModel = (ViewModelBase)propertySheetVM.Content;
                            if (viewModel.Invalid)
                            {
                                hasInvalidContent = true;
                                break;
                            }
                        }
                    }

                    if (hasInvalidContent)
                    {
                        MessageDialogBox.ShowMessage(CalneVio.Common.Resources.Language.Error, CalneVio.Common.Resources.Language.ErrorSaving,
                            CalneVio.Common.Resources.Language.FormInvalid, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxButton.OK);
                        // Returns before committing, so nothing is saved, no event is published
                        // and device options are not saved.
                        return;
                    }

                    // Commit, save and publish run in this order, and the device options save runs
                    // last, after listeners have seen the commit.
                    configService.ConfigurationManager.Commit();
                    configService.SaveConfiguration();
                    configEvent.Publish(new ConfigurationActionEventArgs(ConfigurationAction.Commit));

                    // Execute save on device options
                    InternalCommands.SaveDeviceOptions.Execute(null);
                });

            this.CancelCommand = new CommandBase(arg =>
                {
                    // Rolls back the uncommitted changes and still saves and publishes, mirroring
                    // the OK path with Rollback.
                    configService.ConfigurationManager.Rollback();
                    configService.SaveConfiguration();
                    configEvent.Publish(new ConfigurationActionEventArgs(ConfigurationAction.Rollback));

                    // Execute cancel on device options
                    InternalCommands.CancelDeviceOptions.Execute(null);
                });
        }

        private void SetDefaultTab(PropertySheetId defaultTabId)
        {
            var tab = this.OptionSource.FirstOrDefault(sheet => sheet.Id == defaultTabId);
            // Falls back to index 0 when no sheet has the requested id, including when the list is
            // empty.
            this.DefaultTabIndex = tab != null ? this.OptionSource.IndexOf(tab) : 0;
        }

        public List<PropertySheetViewModel> OptionSource { get; private set; }

        public System.Windows.Input.ICommand CancelCommand { get; private set; }

        public System.Windows.Input.ICommand OkCommand { get; private set; }

        public int DefaultTabIndex { get; private set; }
    }
}
