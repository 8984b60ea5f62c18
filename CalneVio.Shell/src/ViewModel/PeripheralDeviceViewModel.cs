/* Summary: Show a dialog informing a user of their peripheral device state
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Controls;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using System.Windows;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Dialog for a connected peripheral device. A bricked device starts in a checking state with
    /// an indeterminate progress control and a 120-second timer, and the result is shown when the
    /// device reattaches or the timer runs out. A device that is not bricked goes straight to the
    /// OK result. Detaching the device closes the dialog.
    /// </summary>
    public class PeripheralDeviceViewModel : DesktopDialogViewModel
    {
        #region Properties
        public IDevice Device { get; private set; }
        public string TaskText { get; set; }
        public string TaskStatusText { get; set; }
        #endregion

        #region Private Members
        private DispatcherTimer _timer;
        /// <summary>
        /// True only while waiting for a bricked device to reattach. It guards the timer and attach
        /// handlers so the outcome is shown only once.
        /// </summary>
        private bool _determiningDeviceState;
        #endregion

        #region Constructors

        public PeripheralDeviceViewModel(IDevice device)
        {
            this.Device = device;
            Buttons.Add(new DialogButton(Language.Cancel, PromptResult.Cancel));
            Image = @"/CalneVio.Common;component/Resources/ApplicationIcon.ico";
            Title = Resources.Language.ProductName;

            if (Device.IsBricked)
            {
                _determiningDeviceState = true;
                MessageText = string.Format(Resources.Language.PeripheralDeviceConnectedHeader, device.Characteristics.ModelName);
                ExplanationText = string.Format(Resources.Language.PeripheralDeviceConnectedMessage, device.Characteristics.ModelName);
                TaskText = null;
                TaskStatusText = Resources.Language.PeripheralDeviceConnectedStatusChecking;
                CustomContent = new IndeterminateProgressControl(this);
                // The DispatcherTimer's tick runs DeviceStatusCheckExpired on this view model's
                // dispatcher every 120 seconds until it is stopped, and the handlers stop it on
                // the first outcome.
                _timer = new DispatcherTimer(new TimeSpan(0, 0, 120), DispatcherPriority.Normal, DeviceStatusCheckExpired, Dispatcher);
                _timer.Start();
            }
            else
            {
                _determiningDeviceState = false;
                HandleDeviceStatusOk();
            }

            Title = Resources.Language.ProductName;
            // Subscribed in both branches, so detaching the device closes the dialog even after
            // the outcome is shown.
            Device.PropertyChanged += OnDevicePropertyChanged;

            // On completion, Cleanup unsubscribes from the device, which would otherwise keep this
            // dialog reachable through its event, and stops any timer.
            OnComplete = new CommandBase(p => Cleanup());
        }

        #endregion

        #region Methods

        public void DeviceStatusCheckExpired(object sender, EventArgs e)
        {
            // A tick that comes after a reattach has already decided the outcome does nothing.
            if (!_determiningDeviceState)
            {
                return;
            }

            _timer.Stop();
            _determiningDeviceState = false;
            // If the device has not reattached within 120 seconds, it is reported as failed
            // without reading IsBricked again.
            HandleDeviceStatusBricked();
        }

        private void HandleDeviceStatusOk()
        {
            // Invoke runs the update on the UI thread and waits for it to finish.
            Dispatcher.Invoke(new System.Action(() =>
                {
                    Image = @"/CalneVio.Common;component/Resources/Checkmark_Frame_32x32.png";
                    MessageText = string.Format(Resources.Language.PeripheralDeviceStatusOkHeader, Device.Characteristics.ModelName);
                    ExplanationText = string.Format(Resources.Language.PeripheralDeviceStatusOkMessage, Device.Characteristics.ModelName);
                    // Both outcomes replace the Cancel button with Update and Close.
                    Buttons.Clear();
                    Buttons.Add(new DialogButton(Language.Update, PromptResult.Update));
                    Buttons.Add(new DialogButton(Language.Close, PromptResult.Close));
                    CustomContent = null;
                    OnPropertyChanged("ExplanationText");
                    OnPropertyChanged("CustomContent");
                    OnPropertyChanged("MessageText");
                    OnPropertyChanged("Image");
            }));
        }

        private void HandleDeviceStatusBricked()
        {
            Dispatcher.Invoke(new System.Action(() =>
                {
                    Image = @"/CalneVio.Common;component/Resources/error.png";
                    MessageText = string.Format(Resources.Language.PeripheralDeviceStatusFailHeader, Device.Characteristics.ModelName);
                    ExplanationText = string.Format(Resources.Language.PeripheralDeviceStatusFailMessage, Device.Characteristics.ModelName);
                    Buttons.Clear();
                    Buttons.Add(new DialogButton(Language.Update, PromptResult.Update));
                    Buttons.Add(new DialogButton(Language.Close, PromptResult.Close));
                    CustomContent = null;
                    OnPropertyChanged("MessageText");
                    OnPropertyChanged("ExplanationText");
                    OnPropertyChanged("CustomContent");
                    OnPropertyChanged("Image");
                }));
        }

        private void Cleanup()
        {
            Device.PropertyChanged -= OnDevicePropertyChanged;

            if (_timer != null)
                _timer.Stop();
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsAttached") return;

            if (Device.IsAttached)
            {
                if (_determiningDeviceState)
                {
                    _timer.Stop();
                    _determiningDeviceState = false;

                    // A reattach during checking reads IsBricked again to choose the outcome; for
                    // example, a device that comes back no longer bricked shows the OK message.
                    if (Device.IsBricked)
                    {
                        HandleDeviceStatusBricked();
                    }
                    else
                    {
                        HandleDeviceStatusOk();
                    }
                }
            }
            else
            {
                // BeginInvoke queues the close on the UI thread without waiting; IsValid is
                // cleared before CloseNow, the same order CloseView uses in the other dialogs.
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    IsValid = false;

                    if (CloseNow != null)
                    {
                        CloseNow(this, null);
                    }
                }));
            }
        }

        #endregion
    }
};
