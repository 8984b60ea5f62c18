/*
 * Base view model for dialogs tied to one device. It closes itself when that device reports it is
 * no longer attached. The constructor subscribes to the device's PropertyChanged event, and the
 * OnComplete command removes that subscription. A detach notification marks the dialog invalid and
 * raises CloseNow through the dispatcher. A device already detached at construction only makes the
 * dialog invalid.
 */
using System;
using System.ComponentModel;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Base ViewModel for dialogs about a device; the dialog closes when the device is detached.
    /// </summary>
    internal class DeviceDialogViewModel : DesktopDialogViewModel
    {
        public IDevice Device { get; private set; }

        public DeviceDialogViewModel(IDevice device)
        {
            Device = device;
            ((INotifyPropertyChanged)Device).PropertyChanged += OnDevicePropertyChanged;
            // Running OnComplete is what removes the PropertyChanged handler added above.
            OnComplete = new CommandBase(p => Cleanup());
            // When the device is already detached, IsValid is cleared, but CloseNow is not raised
            // here.
            if (!Device.IsAttached)
            {
                IsValid = false;
            }
        }

        private void Cleanup()
        {
            ((INotifyPropertyChanged)Device).PropertyChanged -= OnDevicePropertyChanged;
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to IsAttached are handled, and only a change to false. A device that
            // re-attaches is ignored.
            if (e.PropertyName != "IsAttached")
            {
                return;
            }
            if (Device.IsAttached)
            {
                return;
            }
            // The close is queued on the view model's Dispatcher with BeginInvoke, so it runs
            // later on that dispatcher's thread rather than inside the device's event.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsValid = false;
                    if (CloseNow != null)
                    {
                        CloseNow(this, null);
                    }
                }));
        }
    }
}
