/*
 * Hosts a sync progress view model and ties the window's lifetime to it. An attempt to close the
 * window is turned into a request to run the view model's CancelCommand. The window only really
 * closes after the view model raises CompleteEvent. The _finished flag is the state shared between
 * Finish and OnClosing, so Finish has to run before Close for the close to go through.
 */
using System.ComponentModel;
using System.Windows;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        /// <summary>
        /// gets/sets ProgressViewModel
        /// </summary>
        public ViewModel.SyncProgressViewModel ProgressViewModel { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="progressViewModel"></param>
        public ProgressDialog(ViewModel.SyncProgressViewModel progressViewModel)
        {
            _finished = false;
            InitializeComponent();
            ProgressViewModel = progressViewModel;
            ProgressViewModel.CompleteEvent += new ViewModel.SyncProgressViewModel.CompleteEventHandler(Finish);
            this.DataContext = ProgressViewModel;
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_finished)
            {
                base.OnClosing(e);
                // Cancelling keeps the window open while the sync is asked to stop; the later
                // CompleteEvent drives the real close.
                e.Cancel = true;
                // The view model itself is passed as the command parameter.
                ProgressViewModel.CancelCommand.Execute(ProgressViewModel);
            }
        }

        public void Finish(object sender)
        {
            _finished = true;
            // Close is posted at Background priority rather than called directly, so it runs later
            // on the window's own dispatcher thread, after the work already queued there.
            Dispatcher.BeginInvoke
            (
                DispatcherPriority.Background,
                new System.Threading.SendOrPostCallback
                (
                    delegate(object state)
                    {
                        Close();
                    }
                ),
                null
            );
        }


        #region Implementation

        /// <summary>
        /// False until Finish runs; while false, OnClosing refuses every close.
        /// </summary>
        private bool _finished;

        #endregion Implementation
    }
}
