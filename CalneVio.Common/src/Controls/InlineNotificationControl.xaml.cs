namespace CalneVio.Common.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// The inline notification control displays text at the top on pages, with the option of dismissing it.
    /// </summary>
    public partial class InlineNotificationControl : UserControl
    {
        /// <summary>
        /// Factor to use to collapse visiblity of the control.
        /// </summary>
        private const int CollapsedFactor = 0;

        /// <summary>
        /// Factor to use to expand visibility of the control.
        /// </summary>
        private const int ExpandedFactor = 1;

        /// <summary>
        /// The factor that opacity animation duration should be, relative to the notification duration.
        /// </summary>
        private const double OpacityDurationFactor = 2d;

        /// <summary>
        /// The factor that opacity animation duration should be, relative to the height animation duration.
        /// </summary>
        private const double CollapseDurationFactor = 1.6667;

        /// <summary>
        /// Name of the <see cref="NotificationDismissed"/> dependency property.
        /// </summary>
        private const string NotificationDismissedPropertyName = "NotificationDismissed";

        /// <summary>
        /// Name of the <see cref="AnimationDuration"/> dependency property.
        /// </summary>
        private const string AnimationDurationPropertyName = "AnimationDuration";

        /// <summary>
        /// Name of the <see cref="NotificationText"/> dependency property.
        /// </summary>
        private const string NotificationTextPropertyName = "NotificationText";

        /// <summary>
        /// Name of the <see cref="HeightFactor"/> dependency property.
        /// </summary>
        private const string HeightFactorPropertyName = "HeightFactor";

        /// <summary>
        /// Gets or sets the storyboard used to animate the displaying of the <see cref="InlineNotificationControl"/>.
        /// </summary>
        private Storyboard _fadeInStoryboard = null;

        /// <summary>
        /// Gets or sets the storyboard used to animate the dismissing of the <see cref="InlineNotificationControl"/>.
        /// </summary>
        private Storyboard _fadeOutStoryboard = null;

        /// <summary>
        /// Identifies the <see cref="NotificationDismissed"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NotificationDismissedProperty =
            DependencyProperty.Register(
                NotificationDismissedPropertyName,
                typeof(bool),
                typeof(InlineNotificationControl),
                new PropertyMetadata(false, OnNotificationDismissedChanged));

        /// <summary>
        /// Identifies the <see cref="AnimationDuration"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register(
                AnimationDurationPropertyName,
                typeof(TimeSpan),
                typeof(InlineNotificationControl),
                new PropertyMetadata(TimeSpan.FromMilliseconds(250), OnAnimationDurationChanged));

        /// <summary>
        /// Identifies the <see cref="NotificationText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NotificationTextProperty =
            DependencyProperty.Register(
                NotificationTextPropertyName,
                typeof(string),
                typeof(InlineNotificationControl));

        /// <summary>
        /// Identifies the <see cref="HeightFactor"/> dependency property.
        /// </summary>
        /// <remarks>
        /// Used to reveal the control from the top down, or hide it from the bottom up.
        /// </remarks>
        public static readonly DependencyProperty HeightFactorProperty =
            DependencyProperty.Register(
                HeightFactorPropertyName,
                typeof(double),
                typeof(InlineNotificationControl),
                new FrameworkPropertyMetadata((double)ExpandedFactor, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Initializes a new instance of the <see cref="InlineNotificationControl" /> class.
        /// </summary>
        public InlineNotificationControl()
        {
            this.InitializeComponent();

            // InitializeComponent has to run first: both storyboards target MainGrid, which is
            // only assigned once the XAML has loaded.
            this.InitializeFadeInAnimation();
            this.InitalizeFadeOutAnimation();
        }

        /// <summary>
        /// Gets or sets whether the notification has been dismissed or not.
        /// </summary>
        public bool NotificationDismissed
        {
            get { return (bool)this.GetValue(NotificationDismissedProperty); }
            set { this.SetValue(NotificationDismissedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the duration of the animation used to dismiss the notification.
        /// </summary>
        public TimeSpan AnimationDuration
        {
            get { return (TimeSpan)this.GetValue(AnimationDurationProperty); }
            set { this.SetValue(AnimationDurationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the notification text.
        /// </summary>
        public string NotificationText
        {
            get { return (string)this.GetValue(NotificationTextProperty); }
            set { this.SetValue(NotificationTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the factor used to reveal the notification from the top-down, or hide it from the bottom-up.
        /// </summary>
        public double HeightFactor
        {
            get { return (double)this.GetValue(HeightFactorProperty); }
            set { this.SetValue(HeightFactorProperty, value); }
        }

        /// <summary>
        /// Initializes the storyboard used for the fade-in animation.
        /// </summary>
        private void InitializeFadeInAnimation()
        {
            this._fadeInStoryboard = new Storyboard();

            // The fade-in fades in slower than it expands. With the default 250 ms, the height
            // grows over 250 ms while the opacity takes 500 ms, so the text keeps fading in after
            // the space has opened.
            TimeSpan opacityDuration = TimeSpan.FromMilliseconds(this.AnimationDuration.TotalMilliseconds * OpacityDurationFactor);

            // Opacity is animated on MainGrid rather than on the control itself, so only the
            // content fades.
            DoubleAnimation opacityAnimation = new DoubleAnimation(CollapsedFactor, ExpandedFactor, new Duration(opacityDuration));
            Storyboard.SetTarget(opacityAnimation, this.MainGrid);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(OpacityProperty));
            this._fadeInStoryboard.Children.Add(opacityAnimation);

            DoubleAnimation heightFactorAnimation = new DoubleAnimation(CollapsedFactor, ExpandedFactor, new Duration(this.AnimationDuration));
            // HeightFactor lives on the control itself, and each animated value re-runs
            // MeasureOverride.
            Storyboard.SetTarget(heightFactorAnimation, this);
            Storyboard.SetTargetProperty(heightFactorAnimation, new PropertyPath(HeightFactorProperty));
            this._fadeInStoryboard.Children.Add(heightFactorAnimation);
        }

        /// <summary>
        /// Initializes the storyboard used for the fade-out animation.
        /// </summary>
        private void InitalizeFadeOutAnimation()
        {
            this._fadeOutStoryboard = new Storyboard();

            // The fade-out runs faster than AnimationDuration, and opacity and height share this
            // one span. With the default 250 ms, both finish after about 150 ms (250 / 1.6667).
            TimeSpan overallDuration = TimeSpan.FromMilliseconds(this.AnimationDuration.TotalMilliseconds / CollapseDurationFactor);

            DoubleAnimation opacityAnimation = new DoubleAnimation(ExpandedFactor, CollapsedFactor, new Duration(overallDuration));
            Storyboard.SetTarget(opacityAnimation, this.MainGrid);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(OpacityProperty));
            this._fadeOutStoryboard.Children.Add(opacityAnimation);

            DoubleAnimation heightFactorAnimation = new DoubleAnimation(ExpandedFactor, CollapsedFactor, new Duration(overallDuration));
            Storyboard.SetTarget(heightFactorAnimation, this);
            Storyboard.SetTargetProperty(heightFactorAnimation, new PropertyPath(HeightFactorProperty));
            // HeightFactor affects measure, so every tick of this animation forces a new layout
            // pass. Capping it at 30 frames per second limits how many of those passes run during
            // the collapse.
            Timeline.SetDesiredFrameRate(heightFactorAnimation, 30);
            this._fadeOutStoryboard.Children.Add(heightFactorAnimation);

            // Animations hold their end values, so HeightFactor and opacity stay at 0 here. The
            // Visible state becomes Collapsed only after the collapse has played.
            this._fadeOutStoryboard.Completed += (a, b) =>
                {
                    // Toggle visibility after animation completes.
                    this.ToggleVisibility();
                };
        }

        /// <summary>
        /// Toggles the visibility of this control.
        /// </summary>
        private void ToggleVisibility()
        {
            Visibility opposite = GetAlternateVisibility(this.Visibility);
            this.Visibility = opposite;
        }

        /// <summary>
        /// Gets the visibility of the control to be rendered after the opposite.
        /// </summary>
        /// <param name="visibility">Indicates whether the control is <see cref="Visibility.Visible"/> or <see cref="Visibility.Collapsed"/>.</param>
        /// <returns>If the given visibility is visible, returns collapsed. Otherwise returns visible.</returns>
        private static Visibility GetAlternateVisibility(Visibility visibility)
        {
            Visibility alternate = visibility;

            switch (visibility)
            {
            // Only Visible maps to Collapsed. Hidden and Collapsed both map to Visible.
            case Visibility.Visible:
                alternate = Visibility.Collapsed;
                break;
            default:
                alternate = Visibility.Visible;
                break;
            }

            return alternate;
        }

        /// <summary>
        /// Measures a preferred size of the control.
        /// </summary>
        /// <param name="constraint">Indicates a maximum size of the given layout slot.</param>
        /// <returns>The size the control should specify in layout.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // Determine the base size
            Size baseSize = base.MeasureOverride(constraint);

            // Base this control's height off the base height, times the height factor.
            // Remove the minimum height from the base height, so the height factor can range between 0 and 1, then add it back in.
            double height = ((baseSize.Height - this.MinHeight) * this.HeightFactor) + this.MinHeight;

            // The factor scales the height between MinHeight and the full content height. For
            // example, a content height of 40, a MinHeight of 10 and a factor of 0.5 give (30 *
            // 0.5) + 10 = 25. A factor of 0 leaves exactly MinHeight. An infinite constraint never
            // clamps.
            if (height > constraint.Height)
            {
                height = constraint.Height;
            }

            // Only the height is scaled. The width always stays at the base measured width.
            return new Size(baseSize.Width, height);
        }

        /// <summary>
        /// Handles the click event of the dismissButton.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data associated with this event.</param>
        private void OnDismissButtonClicked(object sender, EventArgs e)
        {
            // Once the notification is dismissed, clicking again changes nothing. The notification
            // shows again only when NotificationDismissed is set back to false.
            this.NotificationDismissed = true;
        }

        /// <summary>
        /// Called when <see cref="NotificationDismissed"/> property value changes.
        /// </summary>
        /// <param name="sender">The sender (in WPF, this is the control who owns the property).</param>
        /// <param name="args">Event data associated with this event.</param>
        private static void OnNotificationDismissedChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            InlineNotificationControl control = sender as InlineNotificationControl;

            if (control == null)
            {
                return;
            }

            // If the value has changed to true, show the dismiss animation.
            if (((bool)args.OldValue == false) && ((bool)args.NewValue == true))
            {
                // The storyboards are built in the constructor, so these checks only matter if a
                // callback arrives before that.
                if (control._fadeOutStoryboard != null)
                {
                    control._fadeOutStoryboard.Begin();
                }
            }

            // If the value has changed to false, show the reveal animation.
            if (((bool)args.OldValue == true) && ((bool)args.NewValue == false))
            {
                if (control._fadeInStoryboard != null)
                {
                    // Visibility is toggled before Begin so that the control is Visible while it
                    // expands. The fade-in restarts both values from 0, so the held end values of
                    // the fade-out do not matter.
                    control.ToggleVisibility();
                    control._fadeInStoryboard.Begin();
                }
            }
        }

        /// <summary>
        /// Called when <see cref="AnimationDuration"/> property value changes.
        /// </summary>
        /// <param name="sender">The sender (in WPF, this is the control who owns the property).</param>
        /// <param name="args">Event data associated with this event.</param>
        private static void OnAnimationDurationChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            InlineNotificationControl control = sender as InlineNotificationControl;

            if (control == null)
            {
                return;
            }

            // The storyboards read AnimationDuration only when they are built, so they are rebuilt
            // to pick up a new value. The fade-out Completed handler is attached to the new
            // storyboard again.
            control.InitializeFadeInAnimation();
            control.InitalizeFadeOutAnimation();
        }
    }
}
