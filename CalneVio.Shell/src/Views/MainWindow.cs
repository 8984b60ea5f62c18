/*
 * The main shell window, which sets the application up. Its constructor makes the Unity container
 * the global resolver, registers the window, its view model and a dialog notifier, and subscribes
 * to window state requests. Once loaded, it hooks the native message loop to track move and resize
 * drags and to take part in logoff or shutdown. Closing runs in stages: ask whether exit may go
 * ahead, show an exiting dialog, block input, then queue background exit, dispose, Application
 * shutdown and CloseComplete on a separate thread. The static Instance field lets the static
 * message hook set end-session state on the window.
 */
namespace CalneVio.Shell.Views
{
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Unity;
    using CalneVio.Common;
    using CalneVio.Common.Commands;
    using CalneVio.Common.Config;
    using CalneVio.Common.Dialogs;
    using CalneVio.Common.View;
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.Tasks;
    using CalneVio.Services.WindowState;
    using CalneVio.Shell;
    using CalneVio.Shell.Config;
    using CalneVio.Shell.Interfaces;
    using ViewModel;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Net.NetworkInformation;
    using System.Threading;
    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities;
    using System.Reflection;


    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
       /// <summary>
        /// The RefreshShortcut Command.
        /// </summary>
        public static RoutedCommand RefreshShortcutCommand = new RoutedCommand();

        /// <summary>
        /// Every constructor call overwrites this field, and the static MsgProcHook reaches
        /// instance state only through it, so it points at the most recently created window.
        /// </summary>
        private static MainWindow Instance = null;

        private bool _isEndSession;
        private bool _isClosing;
        /// <summary>
        /// The field is static because MsgProcHook is static. It is true between the native enter
        /// and exit of a move or resize loop, and IsMoving reads it.
        /// </summary>
        private static bool _sisMoving = false;

        /// <summary>
        /// These are the native message identifiers MsgProcHook switches on; any other message
        /// falls through and returns zero.
        /// </summary>
        internal enum WM : int
        {
            WINDOWPOSCHANGING = 0x47,
            ENTERSIZEMOVE     = 0x0231,
            EXITSIZEMOVE      = 0x0232,
            QUERYENDSESSION   = 0x0011,
            ENDSESSION        = 0x0016
        }
        internal enum LPARAM : uint
        {
            ENDSESSION_CLOSEAPP    = 0x00000001,
            ENDSESSION_CRITICAL    = 0x40000000,
            ENDSESSION_LOGOFF      = 0x80000000
        }

        public IUnityContainer UnityContainer { get; set; }

        /// <summary>
        /// The resolver and IsExiting are set before InitializeComponent, so code that resolves
        /// through DesktopApplication.Resolver from then on finds this container.
        /// </summary>
        public MainWindow(IUnityContainer unityContainer)
        {
            Instance = this;

            UnityContainer = unityContainer;

            DesktopApplication.Resolver = unityContainer;
            DesktopApplication.IsExiting = false;

            this.InitializeComponent();

            // Hooking the message loop needs a native window, which OnLoaded can reach and the
            // constructor cannot.
            Loaded += OnLoaded;

            unityContainer.RegisterInstance(this);

            MainWindowViewModel viewModel = new MainWindowViewModel();
            unityContainer.RegisterInstance(viewModel);
            DataContext = viewModel;

            IEventAggregator eventAggregator = unityContainer.Resolve<IEventAggregator>();
            // OnWindowStateRequest posts each request through the dispatcher instead of acting on
            // the thread that published it.
            eventAggregator.GetEvent<WindowStateChangeRequested>().Subscribe(OnWindowStateRequest);

            DialogMessageNotifier notifier = new DialogMessageNotifier(unityContainer);
            unityContainer.RegisterInstance(notifier);
            MessageHandler = new DialogMessageHandler(unityContainer, this);
 
            // This binds the static refresh shortcut command to the view model's handler for this
            // window only.
            CommandBinding bindRefresh = new CommandBinding(RefreshShortcutCommand, viewModel.ExecutedRefreshShortcutCommand);
            CommandBindings.Add(bindRefresh);
        }

        /// <summary>
        /// RESTORE and any value not listed both show the window and set it back to Normal.
        /// </summary>
        void OnWindowStateRequest(DesktopWindowState requestedState)
        {
            switch (requestedState)
            {
                case DesktopWindowState.HIDE:
                    InvokeHandler(() => Hide());
                    break;
                case DesktopWindowState.EXIT:
                    InvokeHandler(() => Close());
                    break;
                case DesktopWindowState.RESTORE:
                default:
                    InvokeHandler(() =>
                    {
                        Show();
                        WindowState = WindowState.Normal;
                    });
                    break;
            }
        }

        protected void InvokeHandler(ThreadStart method)
        {
            // BeginInvoke queues the delegate, so the caller returns before the action runs. A
            // null delegate is skipped when the queued call runs.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (method != null)
                    method();
            }));
        }

        void OnLoaded(object sender, EventArgs e)
        {
            // FromVisual yields an HwndSource only for a window with a native handle. If it is
            // null, no hook is added, and neither end-session handling nor move tracking takes
            // place.
            HwndSource hwnd = PresentationSource.FromVisual(this) as HwndSource; 
            if (hwnd != null)  
            {
                hwnd.AddHook(MsgProcHook);  
            } 
        }

        public bool IsMoving
        {
            get { return _sisMoving; }
        }

        /// <summary>
        /// Handled messages return a result with handled set to true. Every other message returns
        /// zero and leaves handled unchanged.
        /// </summary>
        static IntPtr MsgProcHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch ((WM) msg)
            {
                case WM.QUERYENDSESSION:
                    // The whole lParam must equal ENDSESSION_CLOSEAPP. A value that combines
                    // flags, such as 0x40000001 with ENDSESSION_CRITICAL, does not match and falls
                    // through unhandled.
                    if (lParam.ToInt64() == (long)LPARAM.ENDSESSION_CLOSEAPP)
                    {
                        LogService.Logger.InfoFormat("QUERYENDSESSION");
                        // The exit query is built here with false, whereas OnClosing builds it
                        // with true; Cancel is read back after the command runs.
                        InternalCommands.QueryApplicationExitData eventArgs = new InternalCommands.QueryApplicationExitData(false);
                        InternalCommands.QueryApplicationExit.Execute(eventArgs);
                        if (eventArgs.Cancel)
                        {
                            LogService.Logger.InfoFormat("QUERYENDSESSION.  Exit cancelled");
                        }

                         // This is set even when exit is cancelled. While it is set, OnClosing
                         // skips its own exit query; an ENDSESSION with wParam zero clears it
                         // again.
                         Instance._isEndSession = true;
                        handled = true;
                        // Returning 1 lets the session end and 0 objects to it.
                        return new IntPtr(eventArgs.Cancel ? 0 : 1);
                    }
                    break;
                case WM.ENDSESSION:
                    LogService.Logger.InfoFormat("ENDSESSION");

                    // A wParam of zero means the session is not ending after all, so the
                    // end-session state is cleared and ApplicationExit is run with false.
                    if (wParam == IntPtr.Zero)
                    {
                        LogService.Logger.InfoFormat("ENDSESSION.  Exit cancelled");
                        Instance._isEndSession = false;
                        InternalCommands.ApplicationExit.Execute(false);
                    }

                    handled = true;
                    break;
                case WM.ENTERSIZEMOVE:
                    if (!_sisMoving)
                    {
                        _sisMoving = true;
                    }
                    break;
                case WM.EXITSIZEMOVE:
                    if (_sisMoving)
                    {
                        _sisMoving = false;
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        private DialogMessageHandler MessageHandler { get; set; }
        
        private Task TaskClosing { get; set; }
        /// <summary>
        /// Cancelling every input event blocks mouse and keyboard input while shutdown runs;
        /// OnClosing attaches this handler.
        /// </summary>
        private void CancelInputEventHandler(object sender, PreProcessInputEventArgs e)
        {
            e.Cancel();
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // Minimizing runs the minimized command and stops there. Any other state change,
            // including maximizing, becomes a RESTORE request to the window state service.
            if (WindowState == WindowState.Minimized)
            {
                InternalCommands.ApplicationMinimizedCommand.Execute(null);
                return; 
            }
            IWindowStateService windowStateService = UnityContainer.Resolve<IWindowStateService>();
            windowStateService.RequestWindowStateChange(DesktopWindowState.RESTORE);

        }
        /// <summary>
        /// The first close is always cancelled in the end, because base.OnClosing only runs on a
        /// new CancelEventArgs from CloseComplete, and e is never allowed through. Shutdown instead
        /// runs on a background task. Any later Closing that arrives while this is in progress is
        /// cancelled. If exit was already agreed during end-session, the user is not asked again.
        /// If the user cancels, _isClosing is cleared.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            LogService.Logger.InfoFormat("OnClosing.  IsEndSession: {0}", _isEndSession);
            if (_isClosing)
            {
                LogService.Logger.InfoFormat("Closing already in progress.", _isEndSession);
                e.Cancel = true;
                // base.OnClosing still runs here, so Closing handlers see the cancelled argument.
                base.OnClosing(e);
                return;
            }

            _isClosing = true;
            e.Cancel = true;

            if (!_isEndSession)
            {
                InternalCommands.QueryApplicationExitData eventArgs = new InternalCommands.QueryApplicationExitData(true);
                InternalCommands.QueryApplicationExit.Execute(eventArgs);

                if (eventArgs.Cancel)
                {
                    LogService.Logger.InfoFormat("QueryApplicationExit.  Exit cancelled");
                    _isClosing = false;
                    // Running ApplicationExit with false tells listeners that exit was abandoned,
                    // the same signal MsgProcHook sends when ENDSESSION is cancelled.
                    InternalCommands.ApplicationExit.Execute(false);
                    return;
                }
            }

            try
            {
                DesktopExitingViewModel desktopExitingViewModel = new DesktopExitingViewModel();
                DesktopDialogWindow dlg = new DesktopDialogWindow(desktopExitingViewModel);
                dlg.Owner = this;
                dlg.Show();

                // Nothing in this class removes this handler, so input stays blocked from here on.
                InputManager.Current.PreProcessInput += new PreProcessInputEventHandler(CancelInputEventHandler);
                DesktopApplication.IsExiting = true;

                // ApplicationExiting and then ApplicationExit(true) run synchronously on the UI
                // thread. An exception is only logged, and the background sequence is still queued
                // afterwards.
                Shell.Commands.ApplicationCommands.ApplicationExiting.Execute(null);
                InternalCommands.ApplicationExit.Execute(true);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Exception occured", ex);
            }
            LogService.Logger.InfoFormat("Finished commands");

            // Operations are added in this order: background exit, dispose, background dispose,
            // Shutdown, then CloseComplete. The last two go back to the UI thread through Invoke.
            TaskClosing = new Task("Desktop Exit", LogService.Logger);
            TaskClosing.AddOperation(new Operation(() =>
            {
                InternalCommands.BackgroundApplicationExit.Execute(true);
            }));
            TaskClosing.AddOperation(new Operation(() =>
            {
                Shell.Commands.ApplicationCommands.ApplicationDispose.Execute(null); 
            }));
            TaskClosing.AddOperation(new Operation(() =>
            {
                InternalCommands.BackgroundApplicationDispose.Execute(null); 
            }));
            TaskClosing.AddOperation(new Operation(() =>
            {
                // Invoke blocks the background thread until the dispatcher has run the call.
                Dispatcher.Invoke(new Action(() => Application.Current.Shutdown()));
            }));
            TaskClosing.AddOperation(new Operation(() =>
            {
                 Dispatcher.Invoke(new Action(() =>  CloseComplete()));
            }));
            TaskClosing.RunOnNewThread();
        }

        private void CloseComplete()
        {
            // The base closing logic runs here with an uncancelled argument, because every
            // argument OnClosing receives is cancelled before it reaches the base.
            base.OnClosing(new CancelEventArgs(false));
        }
    }
}
