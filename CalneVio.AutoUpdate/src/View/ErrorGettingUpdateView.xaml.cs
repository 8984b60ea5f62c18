/*
 * Code-behind for the error-getting-update view; it only loads its markup.
 */
namespace CalneVio.AutoUpdate.View
{
	public partial class ErrorGettingUpdateView
	{
		public ErrorGettingUpdateView()
		{
			this.InitializeComponent();
		}
	}
}
