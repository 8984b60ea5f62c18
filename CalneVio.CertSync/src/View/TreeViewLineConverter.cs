/*
 * Binding converter returning true only when the given TreeViewItem is the last container of its
 * parent ItemsControl.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace CalneVio.CertSync.View
{
	public class TreeViewLineConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a TreeViewItem held in an ItemsControl; anything else fails the
			// cast or the lookup.
			TreeViewItem item = (TreeViewItem)value;
			ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(item);
			return itemsControl.ItemContainerGenerator.IndexFromContainer(item) == itemsControl.Items.Count - 1;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
