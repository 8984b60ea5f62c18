/*
 * Certificate list bound to the application's main view model, passing list events on to it: a
 * double-click opens the selected certificate's details, a resize sends the new width for column
 * stretching, and a scroll change can reset the view to the top.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CalneVio.CertSync.ViewModel;
using CalneVio.Common;

namespace CalneVio.CertSync.View
{
	/// <summary>
	/// Interaction logic for CertSyncListView.xaml.
	/// </summary>
	public partial class CertSyncListView : UserControl
	{
		public CertSyncListView()
		{
			// DataContext is set before InitializeComponent so the XAML bindings see the main view
			// model as soon as they are created.
			this.DataContext = CertSyncApplication.MainViewModel;
			InitializeComponent();
		}

		private void ListView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var originalSource = e.OriginalSource as DependencyObject;

			// A double-click on a check box, or on anything inside one, is ignored so toggling it
			// does not open the details.
			if (DoesSourceEqualTargetType(originalSource, typeof(CheckBox)))
				return;

			var view = sender as ListView;

			if (view == null)
				return;

			ICertificate cert = view.SelectedItem as ICertificate;
			CertSyncApplication.MainViewModel.ShowCertDetails(cert);
		}

		private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if ((sender as ListView) != null)
			{
				if ((sender as ListView).IsVisible)
				{
					// A zero or NaN width from a list not yet laid out is not passed on.
					if (((sender as ListView).ActualWidth == 0) || (double.IsNaN((sender as ListView).ActualWidth)))
						return;

					CertSyncApplication.MainViewModel.StretchColumns((sender as ListView).ActualWidth);
				}
			}
		}

		private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (CertSyncApplication.MainViewModel.FirstScrollChange)
			{
				if ((certificatesMainView != null) && (VisualTreeHelper.GetChildrenCount(certificatesMainView) > 0))
				{
					var firstChild = VisualTreeHelper.GetChild(certificatesMainView, 0);

					// The list's first visual child is expected to be a Decorator wrapping its
					// ScrollViewer; any other template leaves the scroll position alone.
					if (firstChild is Decorator)
					{
						Decorator decorator = firstChild as Decorator;

						ScrollViewer scrollViewer = decorator.Child as ScrollViewer;

						scrollViewer.ScrollToTop();
					}
				}
			}
		}

		private bool DoesSourceEqualTargetType(DependencyObject obj, Type targetType)
		{
			while (obj != null)
			{
				// Exact type match only, so a subclass of the target type does not count.
				if (obj.GetType() == targetType)
					return true;

				obj = VisualTreeHelper.GetParent(obj);
			}

			return false;
		}
	}
}
