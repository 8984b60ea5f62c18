/*
 * A dialog window whose close button closes it, given the shared Dialog window style once its
 * native window exists.
 */
namespace CalneVio.AddinSync.View
{
   using System.Windows;
   using
      Microsoft.Practices
      .Composite.Presentation.Commands;

   using CalneVio.AddinSync.ViewModel;
   using CalneVio.Common.View;
   
   public partial class DetailsView : Window
   {
      public DetailsView()
      {
         InitializeComponent();
         CloseButton.Click += CloseButton_Click;
      }

      void CloseButton_Click(object sender, RoutedEventArgs e)
      {
         this.Close();
      }

      protected override void OnSourceInitialized(System.EventArgs e)
      {
         base.OnSourceInitialized(e);
         // OnSourceInitialized runs after the window's native handle is created, the point at
         // which WindowHelper can restyle it.
         WindowHelper.ResetWindow(this, WinStyle.Dialog);
      }
   }
}
