/*
 * Defines an attached boolean property. When it is set to true on a Selector, double-clicking a
 * ListView runs ShowDetailsCommand on the list's current item, if that item is a PluginViewModel.
 */
namespace CalneVio.AddinSync.Extentions
{
   using System.Windows.Controls;
   using System.Windows.Controls.Primitives;
   using System.Windows.Input;
   using System.Windows;

   using CalneVio.AddinSync.View;
   using CalneVio.AddinSync.ViewModel;
   
   class ListViewExtensions
   {
      public static readonly DependencyProperty ShowDetailsDoubleClickEnabled =
            DependencyProperty.RegisterAttached("ShowDetailsDoubleClickEnabled",
               typeof(bool), typeof(ListViewExtensions), new PropertyMetadata(false, ShowDetailsDoubleClickEnabledChanged));

      public static void SetShowDetailsDoubleClickEnabled(DependencyObject d, bool value)
      {
         d.SetValue(ShowDetailsDoubleClickEnabled, value);
      }

      public static bool GetShowDetailsDoubleClickEnabled(DependencyObject d)
      {
         return (bool)d.GetValue(ShowDetailsDoubleClickEnabled);
      }

      /// <summary>
      /// Only a true value on a Selector subscribes. Removing the handler before adding it means
      /// setting true repeatedly leaves exactly one subscription.
      /// </summary>
      private static void ShowDetailsDoubleClickEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         if (d as Selector != null && (bool)e.NewValue == true)
         {
            Selector selector = (Selector)d;
            selector.MouseDoubleClick -= OnMouseDoubleClick;
            selector.MouseDoubleClick += OnMouseDoubleClick;
         }
      }

      /// <summary>
      /// Uses the current item of the list's items view rather than the element under the mouse. It
      /// exits quietly when the sender is not a ListView or the item is not a PluginViewModel.
      /// </summary>
      private static void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         ListView listView = sender as ListView;
         if (listView == null)
         {
            return;
         }
         PluginViewModel item = listView.Items.CurrentItem as PluginViewModel;
         if (item == null)
         {
            return;
         }
         item.ShowDetailsCommand.Execute(null);            
      }      
   }
}
