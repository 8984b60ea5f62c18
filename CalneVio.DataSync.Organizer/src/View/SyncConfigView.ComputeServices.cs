/*
 * Hosts the sync configuration dialog for a SyncConfigViewModel and lets it close only after the
 * view model raises CompleteEvent. A close request before that is cancelled and passed on to the
 * view model's CancelCommand. Finish first has the view model work out its services, then sets the
 * flag and queues Close, so the repeated OnClosing passes through.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;

using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.DataSync.Organizer.ViewModel;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.View
{
    public partial class SyncConfigView : Window
    {
        private bool _finished = false;

        public SyncConfigView(SyncConfigViewModel viewModel)
        {
            InitializeComponent();
            viewModel.CompleteEvent += new SyncConfigViewModel.CompleteEventHandler(this.Finish);
            this.DataContext = viewModel;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.ThinFlatBorder);
        }

        protected override void OnClosing(CancelEventArgs args)
        {
            if (!_finished)
            {
                base.OnClosing(args);
                // Cancelling keeps the window open; it closes later through Finish once the view
                // model completes.
                args.Cancel = true;
                        
                SyncConfigViewModel viewModel = this.DataContext as SyncConfigViewModel;
                if (viewModel != null)
                {
                    viewModel.CancelCommand.Execute(null);
                }    
            }
        }

        public void Finish (object sender)
        {
            SyncConfigViewModel viewModel = DataContext as SyncConfigViewModel;
            if (viewModel != null)
            {
                // Figure out what services are being synchronized so we can display them in the 
                // sync configuration window. 
                viewModel.ComputeServices();
            }

            // This is set before Close is queued, so the OnClosing that Close triggers sees it and
            // does not cancel.
            _finished = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback((a) => { this.Close(); }), null);
        }
    }
}
