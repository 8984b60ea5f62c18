using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Logging;
using CalneVio.Shell.Views.DeviceSwitchWizard;

using Language = CalneVio.Shell.Resources.Language;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// The ViewModel used by DestinationDevicePreflightPrepView.
    /// </summary>
    internal class DestinationDevicePreflightPrepViewModel : ApplicationContentViewModel, IDeviceClient, ISchedulerClient
    {
        /// <summary>
        /// Represents the state of the new device prep operation.
        /// </summary>
        public enum DevicePrepState
        {
            /// <summary>
            /// This state represents that Device Prep is in progress.
            /// </summary>
            Scanning,

            /// <summary>
            /// This state is when the destination device is not connected.
            /// </summary>
            NotConnected,

            /// <summary>
            /// This state represents that device prep has completed.
            /// </summary>
            Completed,

            /// <summary>
            /// This state represents some error occurred durint device prep.
            /// </summary>
            Error
        }

        /// <summary>
        /// The current state of the device prep operation.
        /// </summary>
        private DevicePrepState m_prepState;

        /// <summary>
        /// Null until SetDestinationDevice is called; BeginDevicePrep treats null as not connected.
        /// </summary>
        private IDevice _destinationDevice;
        /// <summary>
        /// Both tokens are cleared in Dispose so a second Dispose does not unsubscribe twice.
        /// </summary>
        private SubscriptionToken _deviceConnectedEventToken;
        private SubscriptionToken _deviceDisconnectedEventToken;

        /// <summary>
        /// The device information associated with the new device.
        /// </summary>
        public DeviceInfo NewDeviceInfo { get; private set; }

        /// <summary>
        /// Delegate of event handler, invoked when the DevicePrep has completed.
        /// </summary>
        public event EventHandler DevicePrepCompleted;

        /// <summary>
        /// Useful when the control is databound. Gets and sets the device prep state.
        /// </summary>
        public DevicePrepState PrepState
        {
            get
            {
                return m_prepState;
            }
            set
            {
                // update state
                m_prepState = value;

                // give the UI a kick
                CommandManager.InvalidateRequerySuggested();

                // notify any state changes that may impact the UI
                OnPropertyChanged( "PrepState" );
                // IsDevicePrepPending and DevicePrepMessage are computed from PrepState, so they
                // must be raised on every state change or bound views go stale.
                OnPropertyChanged( "IsDevicePrepPending" );
                OnPropertyChanged( "DevicePrepMessage" );
            }
        }

        /// <summary>
        /// Useful when the control is databound. Indicates whether the device prep process is pending.
        /// </summary>
        public bool IsDevicePrepPending
        {
            get
            {
                // True for every state except Completed, so NotConnected and Error also count as
                // pending.
                return ( m_prepState != DevicePrepState.Completed );
            }
        }

        /// <summary>
        /// Useful when the control is databound. Displays a message according the state of device prep.
        /// </summary>
        public string DevicePrepMessage
        {
            get
            {
                switch ( PrepState )
                {
                    // Completed has no message; it falls through to return null.
                    case DevicePrepState.Completed:
                        break;
                    case DevicePrepState.NotConnected:
                        return Language.DeviceSwitchPrepRequiresConnection;
                    case DevicePrepState.Scanning:
                        return Language.DeviceSwitchScanningDevice;
                    case DevicePrepState.Error:
                        return Language.DeviceSwitchPrepError;
                    default:
                        break;
                }
                return null;
            }
        }

        /// <summary>
        /// Check device Inoperative before refresh NotConnected state etc.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Constructor for this ViewModel.
        /// </summary>
        public DestinationDevicePreflightPrepViewModel()
        {
            // Both subscriptions marshal to the UI thread, so the handlers may set PrepState and
            // raise PropertyChanged directly.
            var eventAggregator = App.Resolver.Resolve<IEventAggregator>();

            // we'll need the destination device once it's connected
            _deviceConnectedEventToken =
                eventAggregator
                .GetEvent<DeviceConnectedEvent>()
                .Subscribe( DeviceConnectedEventHandler, ThreadOption.UIThread );

            // and certain cases, we'll want to respond to it being disconnected
            _deviceDisconnectedEventToken =
                eventAggregator
                .GetEvent<DeviceDisconnectedEvent>()
                .Subscribe( DeviceDisconnectedEventHandler, ThreadOption.UIThread );
        }

        /// <summary>
        /// Cleanup at object dispose time.
        /// </summary>
        /// <param name="disposing">
        /// Whether we are disposing or finalizing.
        /// </param>
        protected override void Dispose( bool disposing )
        {
            // Resolved again rather than kept in a field; unsubscribing needs the same aggregator
            // the constructor subscribed on.
            var eventAggregator = App.Resolver.Resolve<IEventAggregator>();

            if ( _deviceConnectedEventToken != null )
            {
                eventAggregator.GetEvent<DeviceConnectedEvent>().Unsubscribe( _deviceConnectedEventToken );
                _deviceConnectedEventToken = null;
            }
            if ( _deviceDisconnectedEventToken != null )
            {
                eventAggregator.GetEvent<DeviceDisconnectedEvent>().Unsubscribe( _deviceDisconnectedEventToken );
                _deviceDisconnectedEventToken = null;
            }

            // Unsubscribe first so no event reaches a disposed view model during base cleanup.
            base.Dispose( disposing );
        }

        /// <summary>
        /// This event handler is invoked when any device becomes connected.
        /// </summary>
        /// <param name="device">The device being connected.</param>
        private void DeviceConnectedEventHandler( IDevice device )
        {
            // We need to make sure the active view model is this; otherwise, we can
            // end up update the UI while the user is out of the device switch wizard 
            // and makes a connection to anther device on Home page. 
            if ( !IsActive )
                return;

            // ignore this device if it is inoperative
            if ( device.Inoperative || !device.IsAttached )
                return;

            // if this is the device we're waiting for, and device prep not started
            if ( _destinationDevice == device &&
                 PrepState != DevicePrepState.Scanning )
            {
                // Prep restarts only for the same device instance set by SetDestinationDevice,
                // compared by reference, and never while a scan is already running, so a repeated
                // connect event does not start a second work item.
                BeginDevicePrep();
            }
        }

        /// <summary>
        /// This event handler is invoked when any device is disconnected.
        /// </summary>
        /// <param name="device">The device being disconnected.</param>
        private void DeviceDisconnectedEventHandler( IDevice device )
        {
            // We need to make sure the active view model is this; otherwise, we can
            // end up update the UI while the user is out of the device switch wizard 
            // and makes a disconnection to anther device on Home page. 
            if ( !IsActive )
                return;

            // Don't do anything if there's no destination device because we'll
            // either just begin device prep if it gets connected, or it will let
            // the wizard know that a new device is connected.
            if ( _destinationDevice != null )
            {
                // if this is the device we're looking at, and it gets disconnected
                // blow the prep state and inform the UI
                if ( device == _destinationDevice )
                {
                    // Only the state changes; the running work item is not cancelled here, and its
                    // callback may still set Completed later.
                    PrepState = DevicePrepState.NotConnected;
                }
            }
        }

        /// <summary>
        /// Sets the device which is our destination device.
        /// </summary>
        /// <param name="destinationDevice">The new destination device, or null.</param>
        public void SetDestinationDevice( IDevice destinationDevice )
        {
            // Does not start prep; callers must call BeginDevicePrep afterwards or wait for a
            // connect event.
            _destinationDevice = destinationDevice;
        }

        /// <summary>
        /// Begins the device prep operation.
        /// </summary>
        public void BeginDevicePrep()
        {
            // Cleared first so a failed or abandoned run never leaves the previous device's info
            // visible.
            NewDeviceInfo = null;

            // Set before the checks below, so observers briefly see Scanning even when the result
            // is NotConnected.
            PrepState = DevicePrepState.Scanning;

            // grab a local reference to the device
            var device = _destinationDevice;

            // bail out if there is no destination device
            if ( device == null )
            {
                // No destination device: report NotConnected rather than Error, because the
                // connect handler can still start prep later.
                PrepState = DevicePrepState.NotConnected;
                return;
            }

            // if it is no longer connected, bail out now
            if ( !device.IsAttached )
            {
                // Same outcome as having no device; prep resumes from DeviceConnectedEventHandler
                // once the device attaches.
                PrepState = DevicePrepState.NotConnected;
                return;
            }

            // create a cancellation token source
            var cts = new CancellationTokenSource();

            // create a work item to do device prep
            var item = device.WorkFactory.CreateDeviceOperationWorkItem( this,
                "NewDevicePrep",
                null,
                TransportType.Usb,
                null,
                WorkType.StartNow | WorkType.Capacity,
                delegate( IDevice devx, object token, DeviceAcquireResult result )
                {
                    // The callback runs once the device is acquired, which can be after it was
                    // unplugged, so attachment is checked again before any work is done.
                    if ( !devx.IsAttached )
                    {
                        PrepState = DevicePrepState.NotConnected;
                        return;
                    }

                    // if we didn't get the device, bail out now
                    if ( result != DeviceAcquireResult.Success )
                    {
                        // Acquisition failure is a hard error, unlike detachment, which is
                        // reported as NotConnected.
                        LogService.Logger.ErrorFormat( "Failed to acquire device: result = {0}", result );
                        PrepState = DevicePrepState.Error;
                        return;
                    }

                    // This should only be called once, but go ahead and nuke the DeviceInfo object if it has been
                    // called already. The control that is waiting on DeviceInfo will invoke this multiple times
                    // sometimes.
                    NewDeviceInfo = null;

                    // Take a snapshot of device info in case other wizard steps modify it
                    NewDeviceInfo = DeviceSwitchWizardUtil.GetDeviceInfo(devx);

                    // Participants run in the order they were added; one participant throwing is
                    // logged and does not stop the rest.
                    foreach ( var participant in m_prepParticipants )
                    {
                        try
                        {
                            // The token from the work item is passed through unchanged; cts is
                            // never cancelled in this class.
                            participant.PerformNewDevicePrep( devx, cts.Token, token );
                        }
                        catch ( Exception e2 )
                        {
                            // Swallowed so prep still completes and DevicePrepCompleted is still
                            // raised.
                            LogService.Logger.Error( "Exception ocurred in device-switch participant's new device prep "
                                                     + "handler -- \n" + e2 );
                        }
                    }

                    // we're all done
                    LogService.Logger.Debug( "DestinationDevicePreflightPrepViewModel - Device prep complete" );
                    // Raised before PrepState becomes Completed, so handlers still see Scanning
                    // and IsDevicePrepPending true.
                    this.Raise( DevicePrepCompleted );
                    PrepState = DevicePrepState.Completed;
                }, cts.Token );

            // if we failed to create the work item, indicate an error
            if ( item != null )
            {
                // if we fail to schedule the work item, inform the user(?)
                if ( !device.WorkScheduler.Schedule( item ) )
                {
                    // A work item that was created but could not be scheduled never runs its
                    // callback, so Error must be set here or the state stays Scanning.
                    LogService.Logger.ErrorFormat( "Failed to schedule work item for device ({0}) failed.", device );
                    PrepState = DevicePrepState.Error;
                    return;
                }
            }
            else
            {
                // Reached only when the factory returns null.
                LogService.Logger.ErrorFormat( "Failed to create work item for device ({0}).", device );
                PrepState = DevicePrepState.Error;
            }
        }

        //this is the list which we'll use to keep the instances of the new device prep participant 
        private readonly List<DeviceSwitchNewDevicePrepViewModel> m_prepParticipants =
            new List<DeviceSwitchNewDevicePrepViewModel>();

        /// <summary>
        /// Used by the DeviceSwitchWizardContext.AddPrepOperation to give the wizard the opportunity to register the
        /// instances of participant.
        /// </summary>
        /// <param name="deviceSwitchNewDevicePrepViewModel">An instance of the participant.</param>
        internal void AddPrepOperation( DeviceSwitchNewDevicePrepViewModel deviceSwitchNewDevicePrepViewModel )
        {
            // Duplicates are not filtered; the same participant added twice runs twice per prep.
            m_prepParticipants.Add( deviceSwitchNewDevicePrepViewModel );
        }

        #region ISchedulerClient Members
        /// <summary>
        /// Get the name of the current state of this object. Needed to implement the ISchedulerClient interface.
        /// </summary>
        /// <returns>The current state of this object.</returns>
        public string Status
        {
            get
            {
                // Reports the enum name, for example "Scanning".
                return PrepState.ToString();
            }
        }
        #endregion ISchedulerClient Members

        #region IDeviceClient Members

        /// <summary>
        /// Get the name of the current object. Needed to implement the IDeviceClient interface
        /// </summary>
        /// <returns>The class name of this object.</returns>
        public string Name
        {
            get
            {
                return "DestinationDevicePreflightPrepViewModel";
            }
        }

        /// <summary>
        /// Load context string for the IDeviceClient Interface
        /// </summary>
        /// <param name="id">Device Client operation context strings.</param>
        /// <param name="v">operation context strings.</param>
        /// <returns>Result.</returns>
        public bool LoadOperationContextString( DeviceClientOperationContextString id, ref string v )
        {
            // Supplies no context strings for any id, and v is left unchanged.
            return false;
        }
        #endregion IDeviceClient Members
    }
}
