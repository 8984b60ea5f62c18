/*
 * Eight states for the device chosen in the switch wizard, with NotSelected as the zero default.
 */
namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
	public enum SelectedDeviceStateEnum
	{
		NotSelected,
		Connecting,
		Connected,
		PasswordRequired,
		ConnectionError,
		BBIDNotSignedIn,
		BackupRestoreBlocked,
		OobeRequired
	}
}
