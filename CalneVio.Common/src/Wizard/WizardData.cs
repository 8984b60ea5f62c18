using System;

namespace CalneVio.Common.Wizard
{
    /// <summary>
    /// Empty base for the per-wizard shared data held in WizardWindow.WizardData.
    /// </summary>
    public class WizardData
    {
    }

    /// <summary>Stores common data used by Wizard pages</summary>
    public class CommonWizardData : WizardData
    {
        /// <summary>
        /// New on every process start, so it identifies the entry only within one run and cannot be
        /// persisted.
        /// </summary>
        public static Guid Key = Guid.NewGuid();

        public CommonWizardData(Object sourceDevice, Object targetDevice)
        {
            this.SourceDevice = sourceDevice;
            this.TargetDevice = targetDevice;
        }

        public Object SourceDevice { get; private set; }

        public Object TargetDevice { get; private set; }
                
        /// <summary>
        /// Handle to the Application Loader client if any used during the wizard.
        /// Certain pages may interact with the loader client to, for example, back it up.
        /// </summary>
        public Object LoaderClient { get; set; }
    }
}
