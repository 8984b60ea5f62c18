/*
 * Holds the tray state that the hidden window binds to: icon, tooltip, visibility, menu items and
 * double-click command. The controller it creates fills all of these in.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using CalneVio.Services.WindowState;
using CalneVioHelper.Common;
using CalneVioHelper.Controllers;

namespace CalneVioHelper.ViewModel
{
 public class DesktopHelperHiddenWindowViewModel : WindowsFormHostViewModel
 {
  private DesktopHelperHiddenWindowController _controller;
  private bool _isTrayIconVisible;
  private string _trayIcon;
  private string _trayToolTip;

  public DesktopHelperHiddenWindowViewModel(IUnityContainer unityContainer)
  {
   TrayMenuItems = new ObservableCollection<TrayMenuItem>();
   // The collection must exist first, because the controller's constructor clears and fills it.
   _controller = new DesktopHelperHiddenWindowController(this, unityContainer);
  }

  public string TrayIcon
  {
   get { return _trayIcon; }
   set
   {
    _trayIcon = value;
    OnPropertyChanged("TrayIcon");
   }
  }

  public string TrayToolTip
  {
   get { return _trayToolTip; }
   set
   {
    _trayToolTip = value;
    OnPropertyChanged("TrayToolTip");
   }
  }

  public bool IsTrayIconVisible
  {
   get { return _isTrayIconVisible; }
   set
   {
    _isTrayIconVisible = value;
    // Raises the change for the derived TrayIconVisibility, which maps true to Visible and false
    // to Hidden.
    OnPropertyChanged("TrayIconVisibility");
   }
  }

  public Visibility TrayIconVisibility
  {
   get { return _isTrayIconVisible ? Visibility.Visible : Visibility.Hidden; }
  }

  public ICommand DoubleClickCommand { get; set; }

  public ObservableCollection<TrayMenuItem> TrayMenuItems { get; set; }
 }
}
