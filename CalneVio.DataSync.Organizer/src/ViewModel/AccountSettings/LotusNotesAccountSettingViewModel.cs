namespace CalneVio.DataSync.Organizer.ViewModel.AccountSettings
{
    /// <summary>
    /// no panel exists for Lotus Notes
    /// </summary>
    internal class LotusNotesAccountSettingViewModel : AccountSettingsViewModel
    {
    }
}
