namespace CalneVio.Services.Interfaces.BesIntegration
{
    /// <summary>
    /// Mail system of a BES integration. Settings store only Exchange and Domino; any other value
    /// reads back as None.
    /// </summary>
    public enum MailServerType
    {
        None = 0,
        Exchange,
        Domino,
        Unknown
    }
}
