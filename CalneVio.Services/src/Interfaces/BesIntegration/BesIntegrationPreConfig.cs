namespace CalneVio.Services.Interfaces.BesIntegration
{
    /// <summary>
    /// Preconfigured mail system of a new device, compared as int with the wizard context's
    /// BESIntegrationPreConfig; values as in CalneVio.Common BesIntegrationPreConfigConstants.
    /// </summary>
    public enum BesIntegrationPreConfig
    {
        None = -1,
        Exchange = 0,
        Domino = 1
    }
}
