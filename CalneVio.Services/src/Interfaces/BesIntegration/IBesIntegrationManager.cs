namespace CalneVio.Services.Interfaces.BesIntegration
{
    using System.Collections.Generic;

    /// <summary>
    /// The BES integration service registered in the container (CalneVio.Services.BesIntegration BesIntegrationManager).
    /// Members are those its callers (CalneVio.CertSync, CalneVio.Services.BesIntegration wizard pages) use.
    /// </summary>
    public interface IBesIntegrationManager
    {
        /// <summary>
        /// Mail server types that might be supported; includeUnavailable also lists those not
        /// detectable now.
        /// </summary>
        IList<MailServerType> GetAvailableBesIntegrationTypes(bool includeUnavailable);

        /// <summary>
        /// Integration settings of the current device, with no session established.
        /// </summary>
        IBesIntegrationSettings GetIntegrationSettings();

        /// <summary>
        /// Integration settings of the given device (an IDevice). The wizard pages pass two
        /// arguments; resolveConflict then is true, as in the parameterless overload.
        /// </summary>
        IBesIntegrationSettings GetIntegrationSettings(object devobj, bool establishSession, bool resolveConflict = true);
    }
}
