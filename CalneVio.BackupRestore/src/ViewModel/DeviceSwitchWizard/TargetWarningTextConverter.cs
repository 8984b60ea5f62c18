using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using CalneVio.BackupRestore.Resources;

namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// Turns a flag set of target device problems into one warning message, or null when there is
    /// none.
    /// </summary>
    public class TargetWarningTextConverter : IValueConverter
    {
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Filling out the arguments while not used is WPF, these are called via XAML generally thus we can't do a check")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Filling out the arguments while not used is WPF, these are called via XAML generally thus we can't do a check")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Filling out the arguments while not used is WPF, these are called via XAML generally thus we can't do a check")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Filling out the arguments while not used is WPF, these are called via XAML generally thus we can't do a check")]
        public Object Convert(Object o, Type type, Object parameter, System.Globalization.CultureInfo culture)
        {
            String text = null;

            if (o != null && o is TargetDeviceStatus)
            {
                TargetDeviceStatus targetDeviceState = (TargetDeviceStatus)o;

                if (targetDeviceState != TargetDeviceStatus.None)
                {
                    // Only the first matching flag is shown, in this priority: initializing, login
                    // failure, OS version, then memory. For example, Initializing together with
                    // LoginFailed shows only the initializing text.
                    if ((targetDeviceState & TargetDeviceStatus.Initializing) > 0)
                    {
                        text = Language.InitializingDevice;
                    }
                    else if ((targetDeviceState & TargetDeviceStatus.LoginFailed) > 0)
                    {
                        text = Language.LoginFailed;
                    }
                    else if ((targetDeviceState & TargetDeviceStatus.IncompatibleOsVersion) > 0)
                    {
                        //Select the device with OS version lower than the Desktop Manager. 
                        //Launch software loading to update the software to the latest version, and run the switch wizard again.
                        text = Language.DeviceSwitchTargetDeviceLowVersion;
                    }
                    else if ((targetDeviceState & TargetDeviceStatus.IncompatibleUserMemory) > 0)
                    {
                        //Select the device with storage capacity equal or higher than the source device.
                        //If you do not have another device available, you may cancel the operation now.
                        //You may continue and run the same Device Switch wizzard later when a new device becomes available.
                        text = Language.DeviceSwitchTargetDeviceLowCapacity;
                    }
                }
            }

            return text;
        }

		public Object ConvertBack(Object o, Type type, Object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way binding only.
			throw new NotSupportedException();
		}
    }
}
