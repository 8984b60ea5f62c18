/*
 * Models a switch from a source device to a destination device. A coordinator tracks both devices
 * and collects members. Each member pairs an option view model with an operation model for each
 * side of the switch. Option view models raise change notification on every set and offer
 * overridable preflight and refresh hooks. Operation models wrap delegates that validate and run
 * the work, and return a result whose items are either fixed or pulled from a delegate. The
 * coordinator re-raises its source device's property changes through its own event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Torrora.Common.Utilities;
using CalneVio.Services.Device;

namespace CalneVio.Common.Models
{
	public class DeviceSwitchOptionViewModel : ViewModel.ViewModelBase
	{
		private string _optionCaptionText = null;
		private string _optionExplainText = null;
		private ViewModel.ViewModelBase _optionContent = null;

		private Boolean _isOptionContentReady = false;

		public string OptionCaptionText
		{
			get
			{
				return _optionCaptionText;
			}
			set
			{
				_optionCaptionText = value;
				OnPropertyChanged("OptionCaptionText");
			}
		}

		public string OptionExplainText
		{
			get
			{
				return _optionExplainText;
			}
			set
			{
				_optionExplainText = value;
				OnPropertyChanged("OptionExplainText");
			}
		}

		public ViewModel.ViewModelBase OptionContent
		{
			get
			{
				return _optionContent;
			}
			set
			{
				_optionContent = value;
				OnPropertyChanged("OptionContent");
			}
		}

		public Boolean IsOptionContentReady
		{
			get
			{
				return _isOptionContentReady;
			}
			set
			{
				_isOptionContentReady = value;
				OnPropertyChanged("IsOptionContentReady");
			}
		}

		public DeviceSwitchOptionViewModel(string captionText, string explainText, ViewModel.ViewModelBase optionContent)
		{
			OptionCaptionText = captionText;
			OptionExplainText = explainText;
			OptionContent = optionContent;
			// Content starts out not ready whatever is passed in; only a later set of
			// IsOptionContentReady changes that.
			IsOptionContentReady = false; // Must be flagged as ready
		}

		/// <summary>
		/// The base returns null, meaning no warning for any stage or device; subclasses override
		/// it to report one.
		/// </summary>
		public virtual DeviceSelectionWarning DoPreflightCheck(DeviceSwitchPreflightCheckStage operation, IDevice device)
		{
			return null;
		}

		public virtual void Refresh()
		{
		}
	}

	/// <summary>
	/// Plain data holder with public fields, returned by DoPreflightCheck overrides.
	/// </summary>
	public class DeviceSelectionWarning
	{
		public String Title;
		public String Message;
		public Boolean CanContinue;
	}

	public class DeviceSwitchOperationResult
	{
		/// <summary>
		/// Success has the same underlying value as SuccessfulItem, so the two names compare equal.
		/// </summary>
		public enum ItemType
		{
			SuccessfulItem,
			Warning,
			Error,
			// Name the callers use (CalneVio.BackupRestore).
			Success = SuccessfulItem
		}

		public class Item
		{
			public ItemType Type { get; set; }
			public String Message { get; set; }
		}

		//IEnumerable is readonly so we cant sort it with linq if it ever gets set
		//our stack or array becomes readonly the second we assign it to be an IEnumerable.
		private IEnumerable<Item> _resultItemCollection;

		//Since a lot of our DoOperation routines fail and sleep and block the UI we rely
		//on a delegate to pull back up an event.
		//In the event that our _resultItemCollection is already set then we will use that
		private Func<IEnumerable<Item>> _resultItemDelegate;

		/// <summary>
		/// Prefers the fixed collection. Otherwise it calls the delegate on every read, so items
		/// are recomputed each time. A delegate returning null, or having no source at all, gives a
		/// new empty list rather than null.
		/// </summary>
		public IEnumerable<Item> Items
		{
			get
			{
				if (_resultItemCollection != null)
				{
					return _resultItemCollection;
				}

				if (_resultItemDelegate != null)
				{
					return _resultItemDelegate() ?? new List<Item>();
				}
				return new List<Item>();
			}
		}

		/// <summary>
		/// A null collection here leaves Items to fall back to an empty list.
		/// </summary>
		public DeviceSwitchOperationResult(IEnumerable<Item> collection)
		{
			_resultItemCollection = collection;
		}

		public DeviceSwitchOperationResult(Func<IEnumerable<Item>> functor)
		{
			_resultItemDelegate = functor;
		}
	}

	public class DeviceSwitchOperationModel
	{
		protected Func<Boolean> OperationValidationDelegate { get; set; }
		protected Func<DeviceSwitchOperationResult> OperationDelegate { get; set; }

		public INotifyProgress OperationProgress { get; protected set; }

		public DeviceSwitchOperationModel(Func<DeviceSwitchOperationResult> operationDelegate, INotifyProgress operationProgress, Func<Boolean> operationValidationDelegate = null)
		{
			OperationDelegate = operationDelegate;
			OperationProgress = operationProgress;
			OperationValidationDelegate = operationValidationDelegate;
		}

		/// <summary>
		/// With no validation delegate, the operation always counts as performable.
		/// </summary>
		public virtual Boolean CanPerformOperation()
		{
			if (OperationValidationDelegate == null)
			{
				return true;
			}
			return OperationValidationDelegate();
		}

		/// <summary>
		/// Returns null when no operation delegate was given, so callers must handle a null result
		/// as well as an empty Items list.
		/// </summary>
		public virtual DeviceSwitchOperationResult PerformOperation()
		{
			if (OperationDelegate != null)
			{
				return OperationDelegate();
			}
			return null;
		}
	}

	/// <summary>
	/// Name and Role are set once at construction; each subclass fixes its Role as member or
	/// coordinator.
	/// </summary>
	public abstract class DeviceSwitchParticipantModel : DisposableBase
	{
		public String Name { get; protected set; }

		public DeviceSwitchParticipantRole Role { get; protected set; }

		protected DeviceSwitchParticipantModel(string name, DeviceSwitchParticipantRole role)
		{
			Name = name;
			Role = role;
		}
	}

	public class DeviceSwitchMemberModel : DeviceSwitchParticipantModel
	{
		public DeviceSwitchOptionViewModel SourceDeviceOptions { get; protected set; }

		public DeviceSwitchOperationModel SourceDeviceOperationModel { get; protected set; }

		public DeviceSwitchOptionViewModel DestinationDeviceOptions { get; protected set; }

		public DeviceSwitchOperationModel DestinationDeviceOperationModel { get; protected set; }

		public DeviceSwitchMemberModel(string name, DeviceSwitchOptionViewModel sourceDeviceOptions, DeviceSwitchOperationModel sourceDeviceOperation, DeviceSwitchOptionViewModel destinationDeviceOptions, DeviceSwitchOperationModel destinationDeviceOperation)
			: base(name, DeviceSwitchParticipantRole.OperationMember)
		{
			SourceDeviceOptions = sourceDeviceOptions;
			SourceDeviceOperationModel = sourceDeviceOperation;
			DestinationDeviceOptions = destinationDeviceOptions;
			DestinationDeviceOperationModel = destinationDeviceOperation;
		}

		/// <summary>
		/// Leaves all four option and operation properties null for a subclass to assign.
		/// </summary>
		protected DeviceSwitchMemberModel(string name)
			: base(name, DeviceSwitchParticipantRole.OperationMember)
		{
		}
	}

	public class DeviceSwitchCoordinatorModel : DeviceSwitchParticipantModel
	{
		public delegate void NotifyDeviceChanged(IDevice device);
		/// <summary>
		/// The notify fields are public delegate fields, not events, so any holder can replace or
		/// invoke them; the setters call them only when the device actually changes.
		/// </summary>
		private IDevice _sourceDevice = null;
		public NotifyDeviceChanged NotifySourceDeviceChanged;
		private IDevice _destinationDevice = null;
		public NotifyDeviceChanged NotifyDestinationDeviceChanged;

		/// <summary>
		/// Unhooks the source device handler so the device no longer references this coordinator;
		/// the destination device never gets a handler.
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
			if (_sourceDevice != null)
			{
				_sourceDevice.PropertyChanged -= OnSourceDevicePropertyChanged;
			}
			base.Dispose(disposing);
		}

		public IDevice SourceDevice
		{
			get
			{
				return _sourceDevice;
			}
			protected set
			{
				// IDevice is an interface, so != compares references; assigning the same device
				// again does nothing. The old handler is removed before the new one is added, so
				// at most one subscription is kept.
				if (_sourceDevice != value)
				{
					if (_sourceDevice != null)
					{
						_sourceDevice.PropertyChanged -= OnSourceDevicePropertyChanged;
					}

					_sourceDevice = value;

					if (_sourceDevice != null)
					{
						_sourceDevice.PropertyChanged += OnSourceDevicePropertyChanged;
					}

					// Propogate for MVVM binding used by the speed bump in Wizard OS switch.
					if (NotifySourceDeviceChanged != null)
					{
						NotifySourceDeviceChanged(_sourceDevice);
					}

					if (SourceDevicePropertyChanged != null)
					{
						// Null args mark a swap of the whole device, unlike forwarded property
						// changes, which carry the device's own args.
						SourceDevicePropertyChanged(this, null);
					}
				}
			}
		}

		public event PropertyChangedEventHandler SourceDevicePropertyChanged;

		/// <summary>
		/// Re-raises with the coordinator as sender, so listeners never see the device itself as
		/// sender.
		/// </summary>
		private void OnSourceDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (SourceDevicePropertyChanged != null)
			{
				SourceDevicePropertyChanged(this, e);
			}
		}

		public IDevice DestinationDevice
		{
			get
			{
				return _destinationDevice;
			}
			protected set
			{
				// Unlike SourceDevice, this setter subscribes to nothing and raises no
				// property-changed event, only the notify delegate.
				if (_destinationDevice != value)
				{
					_destinationDevice = value;

					// Propogate for MVVM binding used by the speed bump in Wizard OS switch.
					if (NotifyDestinationDeviceChanged != null)
					{
						NotifyDestinationDeviceChanged(_destinationDevice);
					}
				}
			}
		}

		protected List<DeviceSwitchMemberModel> Members { get; set; }

		public DeviceSwitchCoordinatorModel(string name)
			: base(name, DeviceSwitchParticipantRole.Coordinator)
		{
			Members = new List<DeviceSwitchMemberModel>();
		}

		/// <summary>
		/// Returns true only when the participant is newly added. Null, or an instance already in
		/// the list by ==, returns false and leaves Members unchanged.
		/// </summary>
		public virtual Boolean RequestParticipation(DeviceSwitchMemberModel participant)
		{
			if (participant == null)
			{
				return false;
			}

			// Ignore duplicate requests
			if (Members.Any(member => (member == participant)))
			{
				return false;
			}

			Members.Add(participant);

			return true;
		}
	}
}
