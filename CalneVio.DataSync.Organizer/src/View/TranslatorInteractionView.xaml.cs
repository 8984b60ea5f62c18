/*
 * Modal window that shows a TranslatorInteractionViewModel, through which a translator asks the
 * user for settings. The constructor subscribes Finish to the view model's CompleteEvent. Any user
 * close before completion is redirected into the view model's CancelCommand. When OK or Cancel
 * completes, Finish marks the window finished and queues the real Close, which OnClosing then
 * allows.
 */
using System;
using System.Windows;
using System.ComponentModel;

using CalneVio.Common.View;
using CalneVio.DataSync.Organizer.ViewModel;

using DispatcherPriority = System.Windows.Threading.DispatcherPriority;


namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for TranslatorInteractionView.xaml.
    /// </summary>
    public partial class TranslatorInteractionView : Window
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="viewModel"></param>
        internal TranslatorInteractionView(TranslatorInteractionViewModel viewModel)
        {
            _finished = false;
            InitializeComponent();
            viewModel.CompleteEvent += new TranslatorInteractionViewModel.CompleteEventHandler(Finish);
            this.DataContext = viewModel;
        }


        /// <summary>
        /// This override prevents the user from resizing the window or using the system or applications icon 
        /// to pop-up the window context menu.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Restyles the native window, which exists only once the source has been initialized.
            WindowHelper.ResetWindow(this, WinStyle.Standard);
        }


        protected override void OnClosing(CancelEventArgs args)
        {
            if (!_finished)
            {
                base.OnClosing(args);
                // The close is vetoed; the cancel command raises CompleteEvent, which leads back
                // through Finish to a close that is permitted.
                args.Cancel = true;
                TranslatorInteractionViewModel viewModel = this.DataContext as TranslatorInteractionViewModel;
                if (viewModel != null)
                {
                    // A null argument is passed; the view model's cancel handler forwards it to
                    // the embedded settings model's CancelCommand.
                    viewModel.CancelCommand.Execute(null);
                }
            }
        }

        public void Finish(object sender)
        {
            // This must be set before the queued Close runs, or OnClosing would veto that close
            // and run the cancel command again.
            _finished = true;
            // Queued at Background priority, so Close runs on the window's dispatcher thread after
            // the pending work there.
            Dispatcher.BeginInvoke
            (
                DispatcherPriority.Background,
                new System.Threading.SendOrPostCallback
                (
                    (x) =>
                    {
                        Close();
                    }
                ),
                null
            );
        }


        #region Implementation

        /// <summary>
        /// Starts false in the constructor and only Finish sets it true.
        /// </summary>
        private bool _finished;

        #endregion Implementation
    }
}
