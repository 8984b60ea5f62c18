using CalneVio.Common.Constants;

namespace CalneVio.Shell.ViewModel.FirstRunWizard
{
    /// <summary>
    /// Values the new-device wizard pages compare with their wizard context.
    /// </summary>
    public static class WizardEnums
    {
        /// <summary>
        /// The context's BESIntegrationPreConfig (an int, BesIntegrationPreConfigConstants).
        /// </summary>
        public static class BesIntegrationPreConfig
        {
            public const int None = BesIntegrationPreConfigConstants.TypeNone;
        }
    }
}
