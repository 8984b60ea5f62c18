namespace CalneVio.DataSync.Organizer.ViewModel.AccountSettings
{
    /// <summary>
    /// no panel exists for Outlook Express
    /// </summary>
    internal class OutlookExpressAccountSettingViewModel : AccountSettingsViewModel
    {
    }
}
