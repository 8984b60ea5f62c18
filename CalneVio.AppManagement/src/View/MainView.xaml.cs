/*
 * Code-behind for the main view. It tells the application-wide MainViewModel when the view is
 * shown or hidden, and asks it to stretch list columns whenever a ListView is resized or becomes
 * visible. Both column events go through one helper, which ignores hidden lists and unusable
 * widths.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System;

namespace CalneVio.AppManagement.View
{
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
            IsVisibleChanged += OnIsVisibleChanged;
        }

        internal void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Activation is queued on the dispatcher instead of running inside the visibility
            // event. IsVisible is read when the queued call runs, not when the event fired.
            Dispatcher.BeginInvoke
                (
                    new Action
                    (
                    delegate
                    {
                        AppManagementApplication.MainViewModel.Activate(this.IsVisible);
                    }
                    )
                );
        }

        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            StrenchListViewColumns(sender);
        }

        private void ListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            StrenchListViewColumns(sender);
        }

        private void StrenchListViewColumns(object sender)
        {
            ListView view = sender as ListView;
            if (view != null && view.IsVisible)
            {
                // A width of 0 or NaN means layout has not measured the list yet, so stretching is
                // skipped.
                if (view.ActualWidth == 0 || double.IsNaN(view.ActualWidth))
                    return;

                AppManagementApplication.MainViewModel.StretchColumns(view.ActualWidth);
            }
        }
    }
}
