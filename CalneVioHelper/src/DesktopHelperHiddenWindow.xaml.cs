/*
 * Invisible shell window that drives the tray icon. It wires the tray commands, shows balloons on
 * request and reacts to window-state events. Requests to show or close the desktop application go
 * to that application over a named pipe. They are then published locally, so this window's own
 * handler updates the tray menu and, on exit, shuts the helper down.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.Constants;
using CalneVio.Common.TrayIcon;
using CalneVio.Common.Utils;
using CalneVio.Common.View;
using CalneVio.Services.WindowState;
using CalneVioHelper.Common;
using CalneVioHelper.ViewModel;

namespace CalneVioHelper
{
 /// <summary>
 /// Interaction logic for DesktopHelperHiddenWindow.xaml
 /// </summary>
 public partial class DesktopHelperHiddenWindow : IDesktopHelperWindow
 {
  public DesktopHelperHiddenWindow(IUnityContainer unityContainer)
  {
  	_unityContainer = unityContainer;
  	InitializeComponent();
  	var aggregator = unityContainer.Resolve<IEventAggregator>();
  	aggregator.GetEvent<WindowStateChangeRequested>().Subscribe(OnWindowStateChangeRequest);
   aggregator.GetEvent<BalloonDisplayRequestEvent>().Subscribe(DisplayBalloon);
   
   // Registered under both the interface and its own type, because App later resolves the concrete
   // type to show it.
   unityContainer.RegisterInstance<IDesktopHelperWindow>(this);
   unityContainer.RegisterInstance(this);
   // The tray service must already be in the container here, because the view model's controller
   // resolves it during construction.
   var vm = new DesktopHelperHiddenWindowViewModel(unityContainer);
   DataContext = vm;
   _unityContainer.RegisterInstance<WindowsFormHostViewModel>(vm);
   IsVisibleChanged += OnIsVisibleChanged;
   _trayIconService = _unityContainer.Resolve<TrayIconService>();
   _trayIconService.DoubleClickCommand = new CommandBase(ShowDesktopSoftware);
   // Double-click, Open and Show share one command, so all three start or surface the desktop
   // application the same way.
   _trayIconService.OpenMenuItem.Command = _trayIconService.DoubleClickCommand;
   _trayIconService.CloseMenuItem.Command = new CommandBase(CloseDesktopSoftware);
   _trayIconService.ShowMenuItem.Command = _trayIconService.DoubleClickCommand;
   vm.DoubleClickCommand = new CommandBase(ShowDesktopSoftware);
  }

  private void DisplayBalloon(BalloonDisplayRequest request)
  {
   Dispatcher.InvokeHandler(() =>
    {
     if(request.CustomBalloon != null)
     {
      NotifyIcon.ShowCustomBalloon(new MessageBalloonPopupView(request.CustomBalloon),
                                   System.Windows.Controls.Primitives.PopupAnimation.Fade,
                                   5000);
     }
     else
     {
      NotifyIcon.ShowBalloonTip(request.Title, request.Message, BalloonIcon.Info);
     }
    });
  }

  private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
   // Any attempt to show the window is undone right away, so the window never stays on screen.
   if(IsVisible)
   {
    Dispatcher.InvokeHandler(Hide);
   }
  }

  private void OnWindowStateChangeRequest(DesktopWindowState state)
  {
   if(state == DesktopWindowState.Exiting)
   {
    // A handler of Exiting can set Cancel to keep the helper running; otherwise ApplicationExit is
    // raised and the window closes. The tray menu is updated for every state either way.
    var args = new CancelEventArgs(false);
    Eventer.Raise(this, Exiting, args);
    if(!args.Cancel)
    {
     Eventer.Raise(this, ApplicationExit);
     Close();
    }
   }
   _trayIconService.UpdateMenuItems(state);
  }

  public event EventHandler<CancelEventArgs> Exiting;
  public event EventHandler ApplicationExit;

  private void ShowDesktopSoftware(object arg)
  {
   // If a CalneVio process is already running, it is asked to show itself. Otherwise CalneVio.exe
   // is started from the entry executable's folder.
   if(ProcessHelper.IsProcessRunning(DesktopProcessName))
   {
    RequestWindowStateChange(DesktopWindowState.Showing);
    return;
   }
   IFilePath desktopProcessPath = new FilePath(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "CalneVio.exe"));
   desktopProcessPath.StartProcess();
  }

  private void CloseDesktopSoftware(object arg)
  {
   RequestWindowStateChange(DesktopWindowState.Exiting);
  }

  private void RequestWindowStateChange(DesktopWindowState windowState)
  {
   // Exceptions from the pipe call are swallowed, so the local event below is still published even
   // when the desktop application cannot be reached.
   try
   {
    using(var clientProxy = new ChannelFactoryClient<IDesktopChannel>(WcfConstants.DesktopApplicationNamedPipeAddress))
    {
     if(clientProxy.TryGetChannel(out var desktopChannel))
     {
      desktopChannel.RequestWindowStateChange(windowState);
     }
    }
   }
   catch(Exception)
   {
    // ignored
   }
   var aggregator = _unityContainer.Resolve<IEventAggregator>();
   aggregator.GetEvent<WindowStateChangeRequested>().Publish(windowState);
  }

  private readonly IUnityContainer _unityContainer;
  private const string DesktopProcessName = "CalneVio";
  private TrayIconService _trayIconService;
 }
}
