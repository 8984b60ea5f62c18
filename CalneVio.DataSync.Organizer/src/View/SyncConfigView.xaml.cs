/*
 * Window for a sync configuration view model that uses a close handshake. Closing through the
 * frame or the system menu runs the view model's CancelConfiguration command instead of closing.
 * Finish is subscribed to the view model's CompleteEvent; it sets _finished and posts the real
 * Close. OnSourceInitialized restyles the native window once it exists.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;

using CalneVio.Common.View;
using CalneVio.DataSync.Organizer.ViewModel;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for SyncConfigView.xaml
    /// </summary>
    public partial class SyncConfigView : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewModel"></param>
        internal SyncConfigView(SyncConfigViewModel viewModel)
        {
            _finished = false;
            InitializeComponent();
            viewModel.CompleteEvent += new SyncConfigViewModel.CompleteEventHandler(Finish);
            this.DataContext = viewModel;
        }


        /// <summary>
        /// This override prevents the user from resizing the window or using the system or applications icon 
        /// to pop-up the window context menu.
        /// </summary>
        /// <param name="e">Not used</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // This is placed here rather than in the constructor because the native window backing
            // the WPF window exists only from this point.
            WindowHelper.ResetWindow(this, WinStyle.Standard);
        }


        protected override void OnClosing(CancelEventArgs args)
        {
            if (!_finished)
            {
                base.OnClosing(args);
                // The close is refused first; it completes only after the view model reports
                // completion through Finish.
                args.Cancel = true;
                SyncConfigViewModel viewModel = this.DataContext as SyncConfigViewModel;
                // The as-cast tolerates a DataContext that has been replaced with something else;
                // in that case the close is still cancelled, but no command runs.
                if (viewModel != null)
                {
                    viewModel.CancelConfiguration.Execute(null);
                }
            }
        }


        public void Finish(object sender)
        {
            // This is set before Close is posted, so the OnClosing that Close triggers sees it and
            // lets the window close.
            _finished = true;
            Dispatcher.BeginInvoke
            (
                System.Windows.Threading.DispatcherPriority.Background,
                new System.Threading.SendOrPostCallback
                (
                    delegate(object state)
                    {
                        // Runs asynchronously after Finish has returned, so the handler that
                        // raised CompleteEvent finishes before the window goes away.
                        Close();
                    }
                ),
                null
            );
        }


        #region Implementation

        private bool _finished;

        #endregion Implementation
    }
}
