using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// Class to represent Flash player which is hosted in WinFormFlashPlayer
    /// </summary>
    public partial class FlashPlayer : IDisposable
    {
        private WinFormFlashPlayer _player;

        /// <summary>
        /// URI which points to flash file.
        /// </summary>
        public Uri Source { get; set; }

        /// <summary>
        /// Initialize component.
        /// </summary>
        public FlashPlayer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize Flash component once FlashPlayer is ready
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void FlashPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            // Created on Loaded rather than in the constructor so that Width, Height and Source
            // already hold their XAML values.
            if (_player != null)
            {
                return;
            }
            _player = new WinFormFlashPlayer();
            var windowsFormsHost = new WindowsFormsHost {Child = _player};
            FlashPlayerGrid.Children.Add(windowsFormsHost);
            // Width and Height must be set explicitly. An unset value is NaN and gives no usable
            // pixel size when cast to int.
            _player.Width = (int)Width;
            _player.Height = (int)Height;
            // Source must be set and absolute. AbsoluteUri throws for a null or relative Uri.
            _player.LoadMovie(Source.AbsoluteUri);
            _player.Play();
        }

        /// <summary>
        /// Stops the Flash player
        /// </summary>
        public void Stop()
        {
            // Does nothing before Loaded or after Dispose.
            if (_player != null)
            {
                _player.Stop();
            }
        }

        /// <summary>
        /// Dispose the disposable objects
        /// </summary>
        public void Dispose()
        {
            if (_player != null)
            {
                // Clearing the field makes repeated Dispose calls and a later Stop harmless.
                _player.Dispose();
                _player = null;
            }
        }
    }
}
