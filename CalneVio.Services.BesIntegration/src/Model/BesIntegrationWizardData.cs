using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Common.Wizard;
using CalneVio.Services.BesIntegration.Resources;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Interfaces.BesIntegration;
using Constants = CalneVio.Common.Constants;

namespace CalneVio.Services.BesIntegration.Model
{
    // This is strongly typed which is ok for now. All relevant code in this project uses this class directly so there is no 
    // need to use an interface and a static factory to call the constructor. This is easier to code with.
    internal class BesIntegrationWizardData : WizardData
    {
        #region Private

        /// <summary>
        /// One shared slot in the wizard's data dictionary, so every page of one wizard window gets
        /// the same context object.
        /// </summary>
        private const string Key = "BesIntegrationWizardData";

        #endregion

        private BesIntegrationWizardData(IBesIntegrationManager manager)
        {
            Manager = manager;
        }

        #region Properties

        public bool IsNewDeviceWizardFlow { get; set; }

        public IDevice SourceDevice { get; set; }

        public IDevice TargetDevice { get; set; }

        public IBesIntegrationManager Manager { get; set; }

        public IBesIntegrationSettings Settings { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the wizard-wide context, creating it with a manager from the resolver on first
        /// call. Device fields are refreshed on every call, so they follow whichever wizard flow
        /// the window is currently in.
        /// </summary>
        public static BesIntegrationWizardData GetContext(WizardWindow wizardWindow)
        {
            // Create and initialize context
            BesIntegrationWizardData context;
            if (!wizardWindow.WizardData.ContainsKey(Key))
            {
                context = new BesIntegrationWizardData(DesktopApplication.Resolver.Resolve<IBesIntegrationManager>());

                wizardWindow.WizardData[Key] = context;
            }
            else
            {
                // Get the context that was configured for current Wizard
                context = wizardWindow.WizardData[Key] as BesIntegrationWizardData;
            }

            // The cast yields null if another type was stored under the key; in that case null is
            // returned without setting any devices.
            if (context != null)
            {
                var newContext = wizardWindow.Context as INewDeviceWizardContext;
                CommonWizardData legacyContext = null;

                if (wizardWindow.WizardData.ContainsKey(Constants.WizardType.SoftwareConfigurationWizard))
                {
                    legacyContext = wizardWindow.WizardData[Constants.WizardType.SoftwareConfigurationWizard] as CommonWizardData;
                }

                // The software configuration wizard data takes precedence over a new-device
                // context when both are present. In that flow both the source and target devices
                // are taken from it.
                if (legacyContext != null)
                {
                    context.IsNewDeviceWizardFlow = false;
                    context.TargetDevice = legacyContext.TargetDevice as IDevice;
                    context.SourceDevice = legacyContext.SourceDevice as IDevice;
                }
                else if (newContext != null)
                {
                    context.IsNewDeviceWizardFlow = true;
                    context.TargetDevice = newContext.NewDevice as IDevice;
                }
            }

            return context;
        }

        #endregion
    }
}
