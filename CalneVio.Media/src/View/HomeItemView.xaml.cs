using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Threading;
using CalneVio.Common.Constants;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Home;
using CalneVio.Common;
using CalneVio.Common.View;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;
using Torrora.Media.Sync;

namespace CalneVio.Media.View
{
    /// <summary>
    /// Interaction logic for HomeItemView.xaml
    /// </summary>
    public partial class HomeItemView
    {
        #region Members

        /// <summary>
        /// Thumbnails range from 90 to 102 pixels, that is 90 plus ThumbScaleRange of 12.
        /// </summary>
        private const int MinThumbWidth = 90;
        private const int MaxThumbWidth = 102;
        private const int ThumbScaleRange = 12;
        /// <summary>
        /// Window heights from 600 to 1000, a span of 400, map onto the 12-pixel thumbnail range.
        /// </summary>
        private const int WindowHeightScaleRange = 400;
        private const string ThumbLengthPropertyName = "ThumbLength";
        private const string ImageListBoxHeightPropertyName = "ImageListBoxHeight";

        /// <summary>
        /// The thumbnail length dependency property.           
        /// </summary>
        public static readonly DependencyProperty ThumbLengthProperty =
            DependencyProperty.Register(ThumbLengthPropertyName, typeof(Double), typeof(HomeItemView));

        /// <summary>
        /// The image list box height dependency property.           
        /// </summary>
        public static readonly DependencyProperty ImageListBoxHeightProperty =
            DependencyProperty.Register(ImageListBoxHeightPropertyName, typeof(Double), typeof(HomeItemView));

        #endregion

        #region Properties

        /// <summary>
        /// Length of the thumbnails.
        /// </summary>
        public Double ThumbLength
        {
            get { return (Double)GetValue(ThumbLengthProperty); }
            set { SetValue(ThumbLengthProperty, value); }
        }      

        #endregion

        #region Constructor

        /// <summary>
        /// Called by the HomeContentView in order to accept its viewmodel.
        /// </summary>
        public HomeItemView(HomeItemViewModel viewModel)
        {
            // The data context is set before InitializeComponent so that bindings see the view
            // model.
            DataContext = viewModel;
            InitializeComponent();
            // Starts at the minimum length until the first visibility or resize event rescales it.
            ThumbLength = MinThumbWidth;
            // Listens to the main window rather than this control, because the thumbnail size
            // follows the window height.
            Application.Current.MainWindow.SizeChanged += OnWindowSizeChanged;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Event handler for the visisble change event.
        /// </summary>        
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Sizes are recomputed on becoming visible, since resizes that happen while hidden
                // may have left them stale.
                SetDividerWidth();
                SetImageListBoxDimensions();
            }
        }

        /// <summary>
        /// Handler for the mouse enter event.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            // The divider is resynced on hover, because the left side's width can change on mouse
            // enter.
            SetDividerWidth();
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Handler for the render event.
        /// </summary>
        /// <param name="drawingContext">Drawing context.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Runs after the base render so that LeftSideControl.ActualWidth reflects the current
            // layout.
            SetDividerWidth();
        }

        /// <summary>
        /// Handler for the mouse leave event.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            // The divider is resynced on mouse leave as well, for the same reason as on mouse
            // enter.
            SetDividerWidth();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Set the divider width.
        /// </summary>
        private void SetDividerWidth()
        {
            // Keeps the divider line exactly as wide as the left-hand content.
            DividerLine.Width = LeftSideControl.ActualWidth;
        }

        /// <summary>
        /// Fix the layout when the window is resized.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Set the width of the horizontal separator regardless.
            SetDividerWidth();

            // SizeChanged unfortunately sends many notifications even when the size has
            // not changed.  Bail if the window hasn't been sized yet.
            if(0.0 == e.PreviousSize.Width)
            {
                // A previous width of 0 means this is the window's first sizing, so rescaling is
                // skipped.
                return;
            }
            // Rescale the images in the image list box.            
            SetImageListBoxDimensions();
        }

        /// <summary>
        /// Scale the thumbnail length to the main window height.
        /// </summary>        
        private void SetImageListBoxDimensions()
        {
            // Size the thumbnails.
            double windowHeight = Application.Current.MainWindow.ActualHeight;
            // Heights are clamped up to the window minimum before scaling.
            double trueWindowHeight = windowHeight < MainWindowDefaults.WindowMinimumHeight ? 
                MainWindowDefaults.WindowMinimumHeight : windowHeight;
            // The ratio is (400 - (1000 - h)) / 400. For h = 800 it is 0.5, and for h = 600 it is
            // 0. Heights under 600 give a negative ratio.
            double windowHeightRatio = (WindowHeightScaleRange -(1000 - trueWindowHeight)) / WindowHeightScaleRange;
            // For example, h = 800 gives (int)(90 + 0.5 * 12) = 96. Heights of 1000 and above use
            // MaxThumbWidth. The cast truncates the fraction.
            ThumbLength = (trueWindowHeight < 1000) ? 
                (int)(MinThumbWidth + (windowHeightRatio * ThumbScaleRange)) : MaxThumbWidth;
        }        

        #endregion

        #region Public methods

        /// <summary>
        /// Serves no function in this case.
        /// </summary>
        public void TransitionToThisMediaType() 
        {
        }

        /// <summary>
        /// Serves no function in this case.
        /// </summary>
        public void TransitionAwayFromThisMediaType(MediaSource newMediaSource, Storyboard storyboard, FrameworkElement containerElement, ApplicationWireframeContentView oldWireFrame)
        {
        }

        #endregion
    }
}
