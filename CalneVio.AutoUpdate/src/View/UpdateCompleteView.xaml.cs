/*
 * Code-behind for the update-complete view, which opens the release notes link itself when it is
 * clicked.
 */
namespace CalneVio.AutoUpdate.View
{
	using System.Diagnostics;

	using CalneVio.AutoUpdate.ViewModel;
	using CalneVio.AutoUpdate.Resources;

	public partial class UpdateCompleteView
	{
		public UpdateCompleteView()
		{
			this.InitializeComponent();
		}

		private void HandleRequestNavigate(object sender, System.Windows.RoutedEventArgs e)
		{
			string navigateUri = this.releaseNotesLink.NavigateUri.ToString();
			// The URI string goes to Process.Start so the system opens it with its default
			// handler.
			Process.Start(navigateUri);
			e.Handled = true;
		}
	}
}
