/*
 * An empty view-model shell exposing the command bound by the sync-by-type menu item.
 */
namespace CalneVio.AddinSync.ViewModel
{
   using System.Diagnostics.CodeAnalysis;
   using System.Windows.Input;   

   using CalneVio.Common.ViewModel;

   class SyncMenuItemsViewModel : ViewModelBase
   {
      public ICommand SyncByTypeCommand { get; internal set; } 
   }
}
