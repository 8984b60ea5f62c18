using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CalneVio.Common
{
    /// <summary>
    /// WaitSpinner is used to indicate loading or transitioning state.
    /// </summary>
    public partial class WaitSpinner
    {
        private AnimationClock _clock;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WaitSpinner"/> class.
        /// </summary>
        public WaitSpinner()
        {
            InitializeComponent();
            // The spinner runs only while visible.
            IsVisibleChanged += WaitSpinnerIsVisibleChanged;
            // Unloading stops the spinner even if IsVisibleChanged never fired.
            Unloaded += WaitSpinnerUnloaded;
        }
        #endregion

        #region Methods
        
        /// <summary>
        /// Handles the Unloaded event of the waitSpinner control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void WaitSpinnerUnloaded(object sender, RoutedEventArgs e)
        {
            EnableSpinner(false);
        }
        /// <summary>
        /// Handles the IsVisibleChanged event of the WaitSpinner control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void WaitSpinnerIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool)e.NewValue;

            EnableSpinner(isVisible);
        }

       /// <summary>
       /// Enables the spinner.
       /// </summary>
       /// <param name="enable">if set to <c>true</c> [enable].</param>
       private void EnableSpinner(bool enable)
        {
            // FindResource walks up from the image to the UserControl resources, where the 0 to
            // 360 rotation lasting one second is defined.
            var storyboard = spinnerImage.FindResource("SpinnerAnimation") as DoubleAnimation;

            if (storyboard != null)
            {
                // One clock is created and reused, so every show and hide drives the same clock.
                if (_clock == null)
                {
                    _clock = storyboard.CreateClock();
                }

                if (enable)
                {
                    // Begin restarts the rotation from 0 each time the spinner becomes visible.
                    SpinnerRotation.ApplyAnimationClock(RotateTransform.AngleProperty, _clock);
                    _clock.Controller.Begin();
                }
                else
                {
                    // Detaching the clock returns the angle to its base value, so a hidden spinner
                    // holds no animated state.
                    SpinnerRotation.ApplyAnimationClock(RotateTransform.AngleProperty, null);
                    _clock.Controller.Stop();
                }
            }
        }
        #endregion
    }
}
