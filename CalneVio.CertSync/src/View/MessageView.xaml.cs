/*
 * Shows a MessageViewModel in a dialog window: the constructor makes the given view model the
 * DataContext for the XAML bindings, and once the native window exists its style is reset to
 * OK/Cancel with no help.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CalneVio.CertSync.ViewModel;
using CalneVio.Common.View;

namespace CalneVio.CertSync.View
{
    public partial class MessageView : Window
    {
        private MessageViewModel ViewModel;

        public MessageView(MessageViewModel viewModel)
        {
            InitializeComponent();
            this.ViewModel = viewModel;
            DataContext = ViewModel;

        }

        /// <summary>
        /// Called when [source initialized].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Done here, after the base call, because this is the first point at which the
            // window's native handle exists.
            WindowHelper.ResetWindow(this, WinStyle.OK_CancelNoHelp);

        }
    }
}
