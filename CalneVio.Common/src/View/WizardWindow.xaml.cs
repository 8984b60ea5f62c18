/*
 * Hosts a wizard as a navigation window that walks a WizardNode graph and shows each node's view
 * model inside a WizardPage. ShowWizardNode resolves nodes and records each shown node in
 * _navigationInfo at _currentIndex. Pages move on through NavigateToAction, journal Back and
 * Forward moves reset _currentIndex in OnNavigating, and reaching FinishNode calls Finish. The
 * window opens minimized and a message hook keeps it hidden until the first ContentRendered
 * centres it on its owner, removes the hook and restores it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;
using CalneVio.Common.Extensions;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Wizard;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow
    {
        #region Nested Classes

        /// <summary>
        /// Each entry stands for one shown page: the node displayed and, once NavigateToAction
        /// leaves that page, the action taken from it.
        /// </summary>
        private class NavigationInfo
        {
            public WizardNode Node { get; set; }

            public string Action { get; set; }
        }

        #endregion

        #region Constructors and Destructors

        // Constructor for Dialog
        public WizardWindow()
        {
            this.InitializeComponent();
            // InitializeComponent runs before the check so the designer can still render the XAML,
            // while any use outside design mode throws.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                throw new InvalidOperationException("This constructor is only intended to be used by designer");
            }
        }


        // Constructor for Wizard
        public WizardWindow(WizardNode root, object context)
        {
            this.InitializeComponent();
                
            // The window starts minimized so that, together with the WndProc hook, it stays out of
            // view until OnWindowContentRendered has positioned it.
            this.WindowState = WindowState.Minimized;
            this.Root = root;
            // This is a shared store for pages, keyed by any comparable value such as the Guid in
            // CommonWizardData.Key.
            this.WizardData = new Dictionary<IComparable, WizardData>();
            this.Context = context;

            if (this.Root != null)
            {
                // Start navigating
                this.ShowWizardNode(this.Root);
            }
                

            this.NavigationService.Navigating += this.OnNavigating;
            this.NavigationService.LoadCompleted += this.OnLoadCompleted;
        }

        /// <summary>
        /// After WPF finishes loading a page, this calls OnLoaded on the page's view model; content
        /// that is not a WizardPage with a WizardPageViewModel, or has no view model, is ignored.
        /// </summary>
        public void OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            var page = e.Content as WizardPage;

            if (page == null)
            {
                return;
            }

            var pageModel = page.DataContext as WizardPageViewModel;

            if (pageModel == null)
            {
                return;
            }

            var viewModel = pageModel.NavigationViewModel;

            if (viewModel != null)
            {
                viewModel.OnLoaded();
            }
        }

        /// <summary>
        /// RemoveBackEntry drops only the newest journal entry, so the call repeats until CanGoBack
        /// turns false.
        /// </summary>
        public void ClearBackHistory()
        {
            while (this.CanGoBack)
            {
                this.RemoveBackEntry();
            }
        }
        #endregion

        #region Public Properties

        public WizardNode Root { get; private set; }

        public Dictionary<IComparable, WizardData> WizardData { get; private set; }

        public object Context { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Follows the named action from the current page's node. First it drops entries after
        /// _currentIndex that were left by Back moves: with three entries and _currentIndex 0,
        /// RemoveRange(1, 2) leaves one, and ShowWizardNode then appends the target and sets
        /// _currentIndex to 1. An action missing from the node's table throws before anything
        /// changes.
        /// </summary>
        public void NavigateToAction(string action)
        {
            var info = this._navigationInfo[this._currentIndex];

            if (!info.Node.Navigation.ContainsKey(action))
            {
                throw new InvalidOperationException(string.Format("Action {0} not defined", action));
            }
            
            if (this._currentIndex < this._navigationInfo.Count - 1 )
            {
                this._navigationInfo.RemoveRange(this._currentIndex + 1, this._navigationInfo.Count - this._currentIndex - 1);
            }

            info.Action = action;

            this.ShowWizardNode(info.Node.Navigation[action]);
        }

        // Cancel Wizard
        public void Cancel()
        {
            // On Cancel Wizard close window and close all subwindows
            if (this.IsVisible && this.IsActive)
            {
                // Set wizard to false if it isn’t set already. Default for cause of dismiss is cancel.
                if (!this.DialogResult.HasValue )
                {
                    this.DialogResult = false;
                }
            }

            // Closes every window except the application's main window, including this one; the
            // loop runs from the end because each closed window leaves Application.Current.Windows
            // and would shift the later indices.
            for (var i = Application.Current.Windows.Count - 1; i >= 0; i--)
            {
                if (Application.Current.Windows[i] != Application.Current.MainWindow)
                {
                    Application.Current.Windows[i].Close();
                }
            }
        }

        // Finish Wizard
        public void Finish()
        {
            if (this.IsVisible && this.IsActive)
            {
                // Set wizard to true if it isn’t set already. Default for cause of dismiss is finish.
                if (!this.DialogResult.HasValue)
                {
                    this.DialogResult = true;
                }
            }

            this.Close();
        }
        #endregion

        /// <summary>
        /// The window handle exists from this point, which makes it the earliest place to add the
        /// HwndSource hook; the hook stays until OnWindowContentRendered removes it.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.NO_ICON | WinStyle.NO_CLOSE);

            this.SetRenderMode(RenderMode.SoftwareOnly);

            var source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }
        
        /// <summary>
        /// Mirrors the Win32 WINDOWPOS layout field for field, because WndProc copies it to and
        /// from the native memory at lParam.
        /// </summary>
        public struct WINDOWPOS 
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public uint flags;
        }

        private const int WM_WINDOWPOSCHANGING = 0x0046;

        private const uint SWP_SHOWWINDOW = 0x0040;

        private const uint SWP_HIDEWINDOW = 0x0080;

        /// <summary>
        /// While hooked, each WM_WINDOWPOSCHANGING has its flags rewritten in place so that
        /// SWP_SHOWWINDOW is cleared and SWP_HIDEWINDOW is set, which turns any attempt to show the
        /// window into a hide. handled stays false so WPF still processes the message.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
            case WM_WINDOWPOSCHANGING:
                var pos = new WINDOWPOS();
                pos = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                pos.flags = pos.flags & ~SWP_SHOWWINDOW;
                pos.flags = pos.flags | SWP_HIDEWINDOW;
                Marshal.StructureToPtr(pos, lParam, true);
                break;

            default:
                break;
            }

            return IntPtr.Zero;
        }



        #region Implementation Methods
        /// <summary>
        /// Shows the first node reachable from wizardNode that wants to be displayed. If a view
        /// model's PreNavigate returns false, the node is skipped by following its
        /// ForwardingAction, which throws if undefined, and reaching FinishNode this way finishes
        /// the wizard. A displayed node is appended and _currentIndex advanced before navigating,
        /// so NavigateToAction from that page finds its own entry.
        /// </summary>
        private void ShowWizardNode(WizardNode wizardNode)
        {
            NavigationViewModel content;

            do {
                
                if (wizardNode == WizardNode.FinishNode)
                {
                    this.Finish();
                    return;
                }

                // GetContent caches one view model per node, so revisiting a node reuses the same
                // instance along with its state.
                content = wizardNode.GetContent(this);

                if (content.PreNavigate())
                {
                    var info = new NavigationInfo {Node = wizardNode};
                    this._navigationInfo.Add(info);

                    this._currentIndex++;

                    var pageModel = new WizardPageViewModel(content);

                    var page = new WizardPage {DataContext = pageModel};
                    
                    this.NavigationService.Navigate(page);
                }
                else
                {
                    if (!wizardNode.Navigation.ContainsKey(content.ForwardingAction))
                    {
                        throw new InvalidOperationException(string.Format("Forwarding action {0} not defined", content.ForwardingAction));
                    }
                    wizardNode = wizardNode.Navigation[content.ForwardingAction];
                }

            } while (!content.PreNavigate());
        }

        /// <summary>
        /// On journal Back or Forward moves, this finds the recorded node whose cached view model
        /// backs the target page and makes that entry current. It throws if no entry matches, which
        /// includes a target that is not a WizardPage, and it leaves other navigation modes alone.
        /// </summary>
        private void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            switch (e.NavigationMode)
            {
                case NavigationMode.Back:
                case NavigationMode.Forward:
                    {
                        var foundIndex = -1;
                        var index = 0;
                        foreach (var info in this._navigationInfo)
                        {
                            var page = e.Content as WizardPage;

                            if (page == null)
                            {
                                continue;
                            }

                            var pageModel = page.DataContext as WizardPageViewModel;

                            if (pageModel == null)
                            {
                                continue;
                            }

                            var viewModel = pageModel.NavigationViewModel;

                            if (info.Node.GetContent(this) == viewModel)
                            {
                                foundIndex = index;
                                break;
                            }

                            index++;
                        }

                        if (foundIndex == -1)
                        {
                            throw new InvalidOperationException("No content found in index");
                        }

                        this._currentIndex = foundIndex;
                    }
                    break;
            }
        }

        /// <summary>
        /// Positions a window over the main window.
        /// The wizard is positioned at the middle of the Main window, instead of the 
        /// 0,0 position
        /// </summary>
        private void OnWindowContentRendered(object sender, EventArgs e)
        {
            Window window = (Window)sender;

            if (!firstTimeRendered)
            {
                return; // Do nothing
            }

            firstTimeRendered = false;

            // For a minimized owner, RestoreBounds supplies its normal position, since Left and
            // Top no longer describe where it will be restored.
            var l = Owner.WindowState == WindowState.Minimized ? Owner.RestoreBounds.Left : Owner.Left;
            var t = Owner.WindowState == WindowState.Minimized ? Owner.RestoreBounds.Top : Owner.Top;

            // This centres the window on its owner: an owner with Left 100 and width 800, holding
            // a 400-wide wizard, gives 100 + (800 - 400) / 2 = 300.
            window.Left = l + ((this.Owner.ActualWidth - window.ActualWidth) / 2);
            window.Top = t + ((this.Owner.ActualHeight - window.ActualHeight) / 2);

            var source = PresentationSource.FromVisual(this) as HwndSource;
            // The hook has to go before WindowState becomes Normal, because otherwise the restore
            // would be turned into a hide.
            source.RemoveHook(WndProc);

            this.WindowState = WindowState.Normal;

            window.ValidateWindowPosition();
        }

        #endregion

        // Hide window state  
        // setting the window state and keep it out of the taskbar until the ContentRendered has executed and we have positioned the window.
        // When the UI is fully loaded we then set the WindowState to Normal which will then display the window in the correct position
        private bool firstTimeRendered = true;

        /// <summary>
        /// Holds the nodes shown so far, in order; _currentIndex points at the entry for the page
        /// on screen and stays -1 until the first node is displayed.
        /// </summary>
        private readonly List<NavigationInfo> _navigationInfo = new List<NavigationInfo>();

        private int _currentIndex = -1;
    }
}
