using System;
using System.Windows;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Only the icon is removed; the close button stays so the help window can be
            // dismissed.
            WindowHelper.ResetWindow(this, WinStyle.NO_ICON);
        }
    }
}
