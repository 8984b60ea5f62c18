/*
 * Keeps a hidden Windows Media Player listener in step with the WMP process. The constructor
 * subscribes to the WMP started and stopped events on the aggregator. On start, the view model's
 * dispatcher disposes any previous listener and wraps a new listener in a zero-size
 * WindowsFormsHost. It stores that host in the view model's WMPInstance, registers the listener in
 * the container, and starts updates. On stop, the same dispatcher disposes the listener.
 * ListenerCreated is raised when the listener reports that its control is ready.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Events;
using Torrora.Media.Source;
using Torrora.Media.Sync;
using CalneVioHelper.Common;
using Torrora.Media.Source.WindowsMedia;
using CommonVM = CalneVio.Common.ViewModel;

namespace CalneVioHelper.Media
{
    internal class WindowsMediaPlayerUpdateHelper : DisposableBase, IWindowsMediaPlayerUpdateHelper
    {
        private readonly IUnityContainer _unityContainer;

        private WindowsFormHostViewModel _desktopHelperViewModel;

        public WindowsMediaPlayerUpdateHelper(IUnityContainer unityContainer, IEventAggregator eventAggregator)
        {
            _unityContainer = unityContainer;
            eventAggregator.GetEvent<WindowsMediaPlayerStartedEvent>().Subscribe(OnWindowsMediaPlayerStarted);
            eventAggregator.GetEvent<WindowsMediaPlayerStoppedEvent>().Subscribe(OnWindowsMediaPlayerTerminated);
        }

        /// <summary>
        /// The ready handler is detached before updates stop. WMPInstance is cleared even when the
        /// host's child is not a listener.
        /// </summary>
        private void DisposeWmpInstance()
        {
            if (ViewModel.WMPInstance != null)
            {
                var listener = ViewModel.WMPInstance.Child as WindowsMediaPlayerListener;
                if(listener != null)
                {
                    listener.WmpControlReady -= OnWmpControlReady;
                    listener.StopMediaPlayerUpdates();
                    listener.Dispose();
                }
                ViewModel.WMPInstance = null;
            }
        }
        public WindowsFormHostViewModel ViewModel 
        { 
            get { 
                // Resolved on first use and cached, so the helper can be built before the view
                // model is available.
                return _desktopHelperViewModel ?? (_desktopHelperViewModel = _unityContainer.Resolve<WindowsFormHostViewModel>()); 
            } 
        }

        public WindowsMediaPlayerListener Listener
        {
            get { 
                // Returns null when there is no host or when the host's child is not a listener.
                return ViewModel.WMPInstance != null ? (ViewModel.WMPInstance.Child as WindowsMediaPlayerListener) : null; 
            }
        }

        public event EventHandler ListenerCreated;

        /// <summary>
        /// Uses the same dispatcher as the start handler, so teardown and creation go through one
        /// queue.
        /// </summary>
        private void OnWindowsMediaPlayerTerminated(VoidType obj)
        {
            ((CommonVM.ViewModelBase)ViewModel).Dispatcher.InvokeHandler(new ThreadStart(DisposeWmpInstance));
        }

        private void OnWindowsMediaPlayerStarted(ApplicationMonitorEventArgs applicationMonitorEventArgs)
        {
            //We want to initiate player updates as soon as Windows Media Player is started
            //WMP initialization fires Window Created events when it is some time, causing the 
            //application to crash. To avoid this, we will put WMP initialzation on the STA thread.
            ((CommonVM.ViewModelBase)ViewModel).Dispatcher.InvokeHandler(new ThreadStart(() =>
            {
                // Removes any earlier listener first, so repeated start events leave only one
                // listener alive.
                DisposeWmpInstance();
                var wmpHost = new System.Windows.Forms.Integration.WindowsFormsHost { Width = 0, Height = 0 };
                var listener = new WindowsMediaPlayerListener();
                // A later registration replaces this one, so resolving the listener from the
                // container gives the most recent one.
                _unityContainer.RegisterInstance(listener);
                wmpHost.Child = listener;
                ViewModel.WMPInstance = wmpHost;

                // The ready handler is attached before StartMediaPlayerUpdates, so a ready signal
                // raised during start is not missed.
                listener.WmpControlReady += OnWmpControlReady;
                listener.StartMediaPlayerUpdates(applicationMonitorEventArgs);
            }));
        }

        private void OnWmpControlReady(object sender, EventArgs e)
        {
            Eventer.Raise(this, ListenerCreated);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This runs on the thread that calls Dispose, not through the dispatcher.
                DisposeWmpInstance();              
            }

            base.Dispose(disposing);
        }
    }
}
