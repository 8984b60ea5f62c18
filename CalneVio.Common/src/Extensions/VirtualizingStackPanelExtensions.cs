using System;
using System.Windows;
using System.Windows.Controls;

namespace CalneVio.Common.Extensions
{
	public static class VirtualizingStackPanelExtensions
	{
		/// <summary>
		/// Enables pixel based scrolling for the attand VirtualizingStackPanel.
		/// </summary>
		public static readonly DependencyProperty IsPixelBasedScrollingProperty =
			DependencyProperty.RegisterAttached("IsPixelBasedScrolling",
			typeof(bool),
			typeof(VirtualizingStackPanelExtensions),
			new UIPropertyMetadata(false, HandleIsPixelBasedScrollingChanged));

		public static bool GetIsPixelBasedScrolling(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsPixelBasedScrollingProperty);
		}

		public static void SetIsPixelBasedScrolling(DependencyObject obj, bool value)
		{
			obj.SetValue(IsPixelBasedScrollingProperty, value);
		}

		/// <summary>
		/// Does nothing when the property is attached to anything other than a
		/// VirtualizingStackPanel.
		/// </summary>
		private static void HandleIsPixelBasedScrollingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var panel = d as VirtualizingStackPanel;
			if (panel == null)
				return;

			// Get the value of the IsPixelBased property via reflection
			var isPixelBasedProperty = typeof(VirtualizingStackPanel).GetProperty("IsPixelBased", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			// IsPixelBased is a non-public framework member reached by reflection; if it cannot be
			// found, setting the attached property throws rather than silently doing nothing.
			if (isPixelBasedProperty == null)
				throw new InvalidOperationException("Pixel based scrolling failed.");

			// The private property is written on every change, so turning the attached value off
			// returns the panel to its default item-based scrolling.
			if ((bool)e.NewValue)
			{
				// Set the value of the IsPixelBased property to True
				isPixelBasedProperty.SetValue(panel, true, null);
			}
			else
			{
				// Set the value of the IsPixelBased property to False
				isPixelBasedProperty.SetValue(panel, false, null);
			}
		}
	}
}
