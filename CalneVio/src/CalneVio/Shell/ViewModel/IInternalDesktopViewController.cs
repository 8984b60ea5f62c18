/*
 * One method that returns an IInternalDialogController for the caller to use.
 */
namespace CalneVio.Shell.ViewModel
{
	public interface IInternalDesktopViewController
	{
		IInternalDialogController CreateDialogController();
	}
}
