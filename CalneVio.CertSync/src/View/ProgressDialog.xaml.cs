/*
 * Modal progress window for a certificate sync. It shows the given CertSyncProgressViewModel as
 * its DataContext and closes itself once that view model raises CompleteEvent, which is routed to
 * Finish.
 */
using System.Windows;
using System.Windows.Threading;
using CalneVio.CertSync.ViewModel;
using CalneVio.Common;
using CalneVio.Common.View;

namespace CalneVio.CertSync.View
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog
    {
        private bool _finished;

        public ProgressDialog(CertSyncProgressViewModel progressViewModel)
        {
            _finished = false;

            InitializeComponent();

            ProgressViewModel = progressViewModel;
            ProgressViewModel.CompleteEvent += Finish;

            DataContext = ProgressViewModel;
        }

        public CertSyncProgressViewModel ProgressViewModel { get; set; }

		protected override void OnSourceInitialized(System.EventArgs e)
		{
			base.OnSourceInitialized(e);
			// This is applied in OnSourceInitialized because the native handle exists only from
			// this point.
			WindowHelper.ResetWindow(this, WinStyle.NoResizeNoMinimizeNoMaximize);
		}

        public void Finish(object sender)
        {
            _finished = true;

            // Close is queued on the window's Dispatcher, so Finish may be called from any thread.
            // At Background priority the close waits until pending input and rendering work has
            // run.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                   new System.Threading.SendOrPostCallback(arg =>
                                                                               {
                                                                                   // Flag the view to close
                                                                                   Close();
                                                                               }), null);
        }
    }
}
