/*
 * Code-behind for the installer-running error view; it only loads its markup.
 */
namespace CalneVio.AutoUpdate.View
{
	public partial class ErrorInstallerRunningView
	{
		public ErrorInstallerRunningView()
		{
			this.InitializeComponent();
		}
	}
}
