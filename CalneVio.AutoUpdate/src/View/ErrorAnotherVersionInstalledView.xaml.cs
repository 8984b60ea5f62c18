/*
 * Code-behind for the another-version-installed error view; it only loads its markup.
 */
namespace CalneVio.AutoUpdate.View
{
	public partial class ErrorAnotherVersionInstalledView
	{
		public ErrorAnotherVersionInstalledView()
		{
			this.InitializeComponent();
		}
	}
}
