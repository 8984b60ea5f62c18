/*
 * Shows a tour window whose player plays the view model's tour address, with the view model also
 * set as data context. Any close, including the one from the start button, stops the player, hides
 * the window and then disposes the player.
 */
namespace CalneVio.Shell.Views
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using CalneVio.Shell.ViewModel;

    /// <summary>
    /// Interaction logic for TourView.xaml
    /// </summary>
    public partial class TourView : Window, IDisposable
    {
        public TourView(TourViewModel viewmodel)
        {
            DataContext = viewmodel;
            this.InitializeComponent();
            if (null != flashPlayer)
            {
                flashPlayer.Source = viewmodel.TourUri;
            }
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // stop flash
            if (null != flashPlayer)
            {
                flashPlayer.Stop();
            }
            // The window is hidden before disposal so it disappears before the player is released.
            this.Hide();
            Dispose();
        }

        public void Dispose()
        {
            if (null != flashPlayer)
            {
                flashPlayer.Dispose();
                // Clearing the field makes a second Dispose call, or a later close, skip the
                // player.
                flashPlayer = null;
            }
        }
    }
}
