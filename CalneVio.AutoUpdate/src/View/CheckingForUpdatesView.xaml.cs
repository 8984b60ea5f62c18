/*
 * Code-behind for the checking-for-updates view: the progress-circle storyboard is resumed when
 * the view becomes visible and paused when hidden, so it animates only while shown.
 */
namespace CalneVio.AutoUpdate.View
{
	using CalneVio.AutoUpdate.Resources;

	public partial class CheckingForUpdatesView
	{
		public CheckingForUpdatesView()
		{
			this.InitializeComponent();
		}

		private void OnVisibilityChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if ((bool) e.NewValue)
			{
				this.ProgressCircleAnimation.Storyboard.Resume();
			}
			else
			{
				this.ProgressCircleAnimation.Storyboard.Pause();
			}
		}
	}
}
