/*
 * Hosts the advanced settings dialog for an AdvancedSettingViewModel and lets it close only after
 * the view model raises CompleteEvent. Until then, every close request is cancelled and passed to
 * the view model's CancelCommand. Finish sets the flag and queues Close, so the OnClosing that
 * follows lets the window go.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CalneVio.Common.View;
using CalneVio.DataSync.Organizer.ViewModel;


namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for AdvancedSettingView.xaml
    /// </summary>
    public partial class AdvancedSettingView : Window
    {
        private bool _finished = false;

        public AdvancedSettingView(AdvancedSettingViewModel viewModel)
        {
            InitializeComponent();

            viewModel.CompleteEvent += new AdvancedSettingViewModel.CompleteEventHandler(this.Finish);
            this.DataContext = viewModel;
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.ThinFlatBorder);
        }

        protected override void OnClosing(CancelEventArgs args)
        {
            if (!_finished)
            {
                base.OnClosing(args);
                args.Cancel = true;

                AdvancedSettingViewModel viewModel = this.DataContext as AdvancedSettingViewModel;
                if (viewModel != null)
                {
                    viewModel.CancelCommand.Execute(null);
                }
            }
        }
        public void Finish(object sender)
        {
            _finished = true;
            // Close is queued at Background priority rather than called directly, so it runs after
            // the code that raised CompleteEvent has returned.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback((a) => { this.Close(); }), null);
        }

    }
}
