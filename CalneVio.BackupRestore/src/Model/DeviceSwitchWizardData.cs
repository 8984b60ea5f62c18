namespace CalneVio.BackupRestore.Model
{
    using System;
    using CalneVio.Common.Wizard;
    using CalneVio.Services.Device;
    using CalneVio.Services.Device.SoftwareLoading;

    /// <summary>
    /// This class will hold all the shared dataa for various WIZARD_STEPS
    /// </summary>
    public class DeviceSwitchWizardData : WizardData
    {
        /// <summary>
        /// A GUID for Reference
        /// </summary>
        public static Guid Key = Guid.NewGuid();

        public IDevice SourceDevice
        {
            get;
            set;
        }

        public IDevice TargetDevice
        {
            get;
            set;
        }

        public ILoaderClient LoaderObject
        {
            get;
            set;
        }

        public bool SwitchedByLoaderClient
        {
            get;
            set;
        }

        public string BackupFileFullName
        {
            get;
            set;
        }
    }
}
