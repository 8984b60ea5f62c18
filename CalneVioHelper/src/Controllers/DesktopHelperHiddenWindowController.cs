/*
 * Keeps the hidden window's view model in step with the shared TrayIconService. On construction it
 * copies the icon and menu items and hands over the double-click command. After that it refreshes
 * the tooltip, icon or menu each time the service raises the matching change event.
 */
using System;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Services.WindowState;
using CalneVioHelper.ViewModel;

namespace CalneVioHelper.Controllers
{
 public class DesktopHelperHiddenWindowController : ControllerBase
 {
  private readonly TrayIconService _trayIconService;
  private readonly DesktopHelperHiddenWindowViewModel _viewModel;

  public DesktopHelperHiddenWindowController(DesktopHelperHiddenWindowViewModel viewModel, IUnityContainer unityContainer) : base(viewModel)
  {
   _viewModel = viewModel;
   _trayIconService = unityContainer.Resolve<TrayIconService>();
   _trayIconService.IconChanged += OnIconChanged;
   _trayIconService.MenuItemsChanged += OnMenuItemsChanged;
   _trayIconService.TextChanged += OnTextChanged;
   _viewModel.DoubleClickCommand = _trayIconService.DoubleClickCommand;
   RefreshTrayIcon();
   RefreshMenuItems();
  }

  private void OnTextChanged(object sender, EventArgs e)
  {
   RefreshText();
  }

  private void RefreshText()
  {
   _viewModel.TrayToolTip = _trayIconService.Text;
  }

  private void OnMenuItemsChanged(object sender, EventArgs e)
  {
   RefreshMenuItems();
  }

  private void RefreshTrayIcon()
  {
   _viewModel.TrayIcon = _trayIconService.Icon;
  }

  private void OnIconChanged(object sender, EventArgs e)
  {
   RefreshTrayIcon();
  }

  private void RefreshMenuItems()
  {
   // Rebuilds the list from scratch in the service's sorted order. The tray icon is shown only
   // while at least one item exists, so an empty list hides it.
   InvokeHandler(() =>
    {
     _viewModel.TrayMenuItems.Clear();
     foreach(TrayMenuItem menuItem in _trayIconService.SortedMenuItems)
     {
      _viewModel.TrayMenuItems.Add(menuItem);
     }
     _viewModel.IsTrayIconVisible = _viewModel.TrayMenuItems.Count > 0;
    });
  }
 }
}
