/*
 * Code-behind for the disk-full error view; it only loads its markup.
 */
namespace CalneVio.AutoUpdate.View
{
	using CalneVio.AutoUpdate.ViewModel;
	using CalneVio.AutoUpdate.Resources;

	public partial class ErrorDiskFullView
	{
		public ErrorDiskFullView()
		{
			this.InitializeComponent();
		}
	}
}
