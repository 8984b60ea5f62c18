/*
 * A dialog window for a MultiServiceSettingViewModel that the user cannot close directly. Any
 * close attempt is cancelled and turned into the view model's CancelCommand. The window really
 * closes only after the view model raises CompleteEvent. That event calls Finish, which sets
 * _finished and queues Close on the dispatcher, so the next OnClosing lets the close go through.
 */
namespace CalneVio.DataSync.Organizer.View
{
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    using CalneVio.Common.View;
    using Desktop = CalneVio;

    using CalneVio.DataSync.Organizer.Model;
    using CalneVio.DataSync.Organizer.ViewModel;

    /// <summary>
    /// Interaction logic for MultiServiceSettingView.xaml
    /// </summary>
    public partial class MultiServiceSettingView : Window
    {
        #region Private Data
        /// <summary>
        /// This flag gates OnClosing, and only Finish sets it to true.
        /// </summary>
        private bool _finished;
        #endregion

        #region Constructors
        public MultiServiceSettingView(MultiServiceSettingViewModel viewModel)
        {
            this._finished = false;
            InitializeComponent();
            viewModel.CompleteEvent += this.Finish;
            this.DataContext = viewModel;
        }
        #endregion

        #region Overrides
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowHelper.ResetWindow(this, Desktop.Common.View.WinStyle.Dialog);

        }

        /// <summary>
        /// Until Finish has run, every close request is vetoed. The Closing event still reaches its
        /// subscribers through the base call before Cancel is set to true.
        /// </summary>
        protected override void OnClosing(CancelEventArgs args)
        {
            if (!this._finished)
            {
                base.OnClosing(args);
                args.Cancel = true;

                var viewModel = this.DataContext as MultiServiceSettingViewModel;
                if (viewModel != null)
                {
                    // The view model decides what cancelling means. The window stays open until
                    // that view model raises CompleteEvent.
                    viewModel.CancelCommand.Execute(null);
                }
            }
        }
        #endregion

        #region Members

        /// <summary>
        /// Finish can be called from any thread, because Close is marshalled to the UI thread at
        /// Background priority. _finished is set before the call is queued, so the later OnClosing
        /// sees it and allows the close.
        /// </summary>
        public void Finish(object sender)
        {
            this._finished = true;
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                        new SendOrPostCallback(delegate
                        {
                            this.Close();
                        }), null);
        }
        #endregion
    }
}
