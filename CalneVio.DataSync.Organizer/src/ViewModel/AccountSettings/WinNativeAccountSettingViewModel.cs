namespace CalneVio.DataSync.Organizer.ViewModel.AccountSettings
{
    /// <summary>
    /// no panel exists for Win Native
    /// </summary>
    internal class WinNativeAccountSettingViewModel : AccountSettingsViewModel
    {
    }
}
