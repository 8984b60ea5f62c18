/*
 * A callback that takes one flag saying whether to install.
 */
namespace CalneVio.Shell.Dialogs
{
	internal delegate void InstallAction(bool install);
}
