/*
 * Holds the XAML value converters and small view models for the device-switch wizard. The three
 * converters turn a TargetDeviceStatus into a warning visibility, a spinner visibility and an
 * error flag. The command view model pairs a device with a command and a status, and it raises a
 * change notification when the status is updated. The message-box view model accepts a
 * native-style message box type value and decodes it into buttons and an icon. The button each
 * button carries is the integer that LoaderClientEventHandler returns to the loader.
 */
namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
	using CalneVio.Common.Resources;
	using System;
	using System.Globalization;
	using System.Runtime.CompilerServices;
	using System.Windows;
	using System.Windows.Data;

	public class TargetWarningVisibilityConverter : IValueConverter
	{
		public object Convert(object o, Type type, object parameter, CultureInfo culture)
		{
			Visibility visible = Visibility.Collapsed;
			// A null value or a value of any other type leaves the warning hidden, so only a real
			// status other than Ok shows it.
			if (o != null && o is TargetDeviceStatus)
			{
				TargetDeviceStatus status = (TargetDeviceStatus)o;
				if (status != TargetDeviceStatus.Ok)
				{
					visible = Visibility.Visible;
				}
			}
			return visible;
		}

		public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class WaitSpinConverter : IValueConverter
	{
		public object Convert(object o, Type type, object parameter, CultureInfo culture)
		{
			Visibility visible = Visibility.Collapsed;
			if (o != null && o is TargetDeviceStatus)
			{
				TargetDeviceStatus status = (TargetDeviceStatus)o;
				// The spinner shows only while the device is initializing; every other status, and
				// a null value, hides it.
				if (status == TargetDeviceStatus.InitializingDevice)
				{
					visible = Visibility.Visible;
				}
			}
			return visible;
		}

		public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class ErrorConverter : IValueConverter
	{
		public object Convert(object o, Type type, object parameter, CultureInfo culture)
		{
			// Starts as true, so null or a value that is not a status counts as an error; only Ok
			// and InitializingDevice clear it.
			bool error = true;
			if (o != null && o is TargetDeviceStatus)
			{
				TargetDeviceStatus status = (TargetDeviceStatus)o;
				if (status == TargetDeviceStatus.Ok)
				{
					error = false;
				}
				else if (status == TargetDeviceStatus.InitializingDevice)
				{
					error = false;
				}
			}
			return error;
		}

		public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class DeviceWizardCommandViewModel : Common.ViewModel.ViewModelBase
	{
		public DeviceWizardCommandViewModel(Services.Device.IDevice _device, System.Windows.Input.ICommand command)
		{
			Device = _device;
			InternalCommand = command;
			// updating a WaitSpinnerConverter in xaml later on so that we need to have initial state set right
			TargetStatus = TargetDeviceStatus.Ok;
		}

		/// <summary>
		/// A command-less entry for a device whose status is given up front, so InternalCommand
		/// stays null.
		/// </summary>
		public DeviceWizardCommandViewModel(Services.Device.IDevice _device, TargetDeviceStatus status)
		{
			Device = _device;
			InternalCommand = null;
			TargetStatus = status;
		}

		public DeviceWizardCommandViewModel(Services.Device.IDevice _device, System.Windows.Input.ICommand command, TargetDeviceStatus status)
		{
			Device = _device;
			InternalCommand = command;
			TargetStatus = status;
		}

		public Services.Device.IDevice Device { get; set; }

		public System.Windows.Input.ICommand InternalCommand { get; set; }

		public NewDeviceSelectionViewModel NewDeviceSelectionViewModel { get; set; }

		public TargetDeviceStatus TargetStatus { get; set; }

		/// <summary>
		/// TargetStatus is a plain auto-property, so only this method tells bindings, such as the
		/// converters above, that the status changed; setting the property directly refreshes
		/// nothing.
		/// </summary>
		public void UpdateStatusDelegate(TargetDeviceStatus status)
		{
			this.TargetStatus = status;
			OnPropertyChanged(@"TargetStatus");
		}
	}

	public class SwitchWizardMessageBoxViewModel : Common.ViewModel.DesktopDialogViewModel
	{
		public SwitchWizardMessageBoxViewModel(string title, string message, uint messageboxType)
		{
			// Buttons and icon both come from the same type value, read through separate bit
			// masks; the icon is left unset when no icon flag matches.
			this.InitializeButtons(messageboxType);
			this.InitializeImage(messageboxType);

			this.MessageText = title;
			this.ExplanationText = message;
			this.Title = title;
		}

		private void InitializeImage(uint messageboxType)
		{
			if (this.IsIconType(messageboxType, NativeMessageBoxImage.MB_ICONERROR))
			{
				this.Image = @"/CalneVio.Common;component/Resources/error.png";
			}
			else if (this.IsIconType(messageboxType, NativeMessageBoxImage.MB_ICONQUESTION))
			{
				// Question and information flags both use the info image.
				this.Image = @"/CalneVio.Common;component/Resources/info.png";
			}
			else if (this.IsIconType(messageboxType, NativeMessageBoxImage.MB_ICONWARNING))
			{
				this.Image = @"/CalneVio.Common;component/Resources/warning.png";
			}
			else if (this.IsIconType(messageboxType, NativeMessageBoxImage.MB_ICONINFORMATION))
			{
				this.Image = @"/CalneVio.Common;component/Resources/info.png";
			}
		}

		private class NativeMessageBoxImage
		{
			/// <summary>
			/// Icon codes fill the second-lowest hex digit, which IsIconType isolates with the 0xF0
			/// mask.
			/// </summary>
			public static uint MB_ICONINFORMATION = 0x40;
			public static uint MB_ICONWARNING = 0x30;
			public static uint MB_ICONQUESTION = 0x20;
			public static uint MB_ICONERROR = 0x10;
		}

		public class NativeMessageBoxButton
		{
			/// <summary>
			/// Button layouts fill the lowest hex digit, which IsButtonType isolates with the 0xF
			/// mask.
			/// </summary>
			public static uint MB_ABORTRETRYIGNORE = 0x2;
			public static uint MB_CANCELTRYCONTINUE = 0x6;
			public static uint MB_HELP = 0x4000;
			public static uint MB_OK = 0x0;
			public static uint MB_OKCANCEL = 0x1;
			public static uint MB_RETRYCANCEL = 0x5;
			public static uint MB_YESNO = 0x4;
			public static uint MB_YESNOCANCEL = 0x3;
		}

		private class SwtichWizardMessageBoxResult
		{
			/// <summary>
			/// The values carried by the buttons and sent back to the loader as the dialog result.
			/// </summary>
			public static uint Ok = 0x1;
			public static uint Yes = 0x6;
			public static uint No = 0x7;
			public static uint Abort = 0x3;
			public static uint Retry = 0x4;
			public static uint TryAgain = 0xa;
			public static uint Ignore = 0x5;
			public static uint Cancel = 0x2;
			public static uint Continue = 0xB;
		}

		private bool IsButtonType(uint type, uint nativeType)
		{
			// Example: 0x34 & 0xF gives 0x4, so it matches MB_YESNO. A value whose low digit is 0
			// matches MB_OK, because 0 is its code.
			return ((type & (uint)0xF) == nativeType);
		}

		private bool IsIconType(uint type, uint nativeType)
		{
			// Example: 0x34 & 0xF0 gives 0x30, so it matches MB_ICONWARNING, and a 0x34 box shows
			// Yes/No buttons with the warning image.
			return ((type & (uint)0xF0) == nativeType);
		}

		private void InitializeButtons(uint nativeButtonType)
		{
			if (this.IsButtonType(nativeButtonType, SwitchWizardMessageBoxViewModel.NativeMessageBoxButton.MB_ABORTRETRYIGNORE))
			{
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Abort, SwtichWizardMessageBoxResult.Abort, false));
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Retry, SwtichWizardMessageBoxResult.Retry, false));
				// The last argument marks which button is the default; here it is Ignore, not the
				// first button.
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Ignore, SwtichWizardMessageBoxResult.Ignore, true));
			}
			else if (this.IsButtonType(nativeButtonType, SwitchWizardMessageBoxViewModel.NativeMessageBoxButton.MB_CANCELTRYCONTINUE))
			{
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Continue, SwtichWizardMessageBoxResult.Continue, true));
				// Try Again uses the localized Retry text but returns the TryAgain code, not the
				// Retry code.
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Retry, SwtichWizardMessageBoxResult.TryAgain, false));
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Cancel, SwtichWizardMessageBoxResult.Cancel, false));
			}
			else if (this.IsButtonType(nativeButtonType, SwitchWizardMessageBoxViewModel.NativeMessageBoxButton.MB_OK))
			{
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Ok, SwtichWizardMessageBoxResult.Ok, true));
			}
			else if (this.IsButtonType(nativeButtonType, SwitchWizardMessageBoxViewModel.NativeMessageBoxButton.MB_OKCANCEL))
			{
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Ok, SwtichWizardMessageBoxResult.Ok, true));
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Cancel, SwtichWizardMessageBoxResult.Cancel, false));
			}
			else if (this.IsButtonType(nativeButtonType, SwitchWizardMessageBoxViewModel.NativeMessageBoxButton.MB_RETRYCANCEL))
			{
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Retry, SwtichWizardMessageBoxResult.Retry, true));
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Cancel, SwtichWizardMessageBoxResult.Cancel, false));
			}
			else if (this.IsButtonType(nativeButtonType, SwitchWizardMessageBoxViewModel.NativeMessageBoxButton.MB_YESNO))
			{
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Yes, SwtichWizardMessageBoxResult.Yes, true));
				Buttons.Add(new Common.Dialogs.DialogButton(Language.No, SwtichWizardMessageBoxResult.No, false));
			}
			else if (this.IsButtonType(nativeButtonType, SwitchWizardMessageBoxViewModel.NativeMessageBoxButton.MB_YESNOCANCEL))
			{
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Yes, SwtichWizardMessageBoxResult.Yes, true));
				Buttons.Add(new Common.Dialogs.DialogButton(Language.No, SwtichWizardMessageBoxResult.No, false));
				Buttons.Add(new Common.Dialogs.DialogButton(Language.Cancel, SwtichWizardMessageBoxResult.Cancel, false));
			}
		}
	}
}
