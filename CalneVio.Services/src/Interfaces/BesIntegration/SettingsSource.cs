namespace CalneVio.Services.Interfaces.BesIntegration
{
    /// <summary>
    /// Where the settings for establishing a session come from. PolicyFile and Registry
    /// pre-configure the mail library; the others do not.
    /// </summary>
    public enum SettingsSource
    {
        Default = 0,
        Registry,
        PolicyFile,
        HostData,
        NewSetting,
        From_Preconfiguration
    }
}
