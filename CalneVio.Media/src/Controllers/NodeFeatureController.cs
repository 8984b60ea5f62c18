using CalneVio.Media.ViewModel;
using Torrora.Media.Device;

namespace CalneVio.Media.Controllers
{
	/// <summary>
	/// NodeFeatureController
	/// </summary>
	public abstract class NodeFeatureController : ControllerBase
	{
		#region Constructors (1)

		/// <summary>
		/// Default Contructor
		/// </summary>
		/// <param name="viewModel">Node Feature View Model</param>
		public NodeFeatureController( NodeFeatureViewModel viewModel ) : base( viewModel )
		{
			// The base class gets the same view model; keeping it here as NodeFeatureViewModel
			// lets the tip flag be set without a cast.
			ViewModel = viewModel;
			SubscribeToEvents();
		} //NodeFeatureController

		#endregion Constructors

		#region Properties (1)
	
		// Public Properties (1) 

		/// <summary>
		/// NodeFeatureViewModel
		/// </summary>
		public NodeFeatureViewModel ViewModel { get; private set; }
		#endregion Properties

		#region Methods (7)
		
		// Private Methods (1) 

		/// <summary>
		/// SetShowDragMediaTip
		/// </summary>
		private void SetShowDragMediaTip()
		{
			// The drag tip shows only while at least one device is connected and the user has
			// never copied media. For example, one device and no prior copy shows it, while zero
			// devices hides it.
			ViewModel.ShowDragMediaTip = (DeviceService.Devices.Count > 0) && !Api.NodeRegistry.Desktop.UserHasCopiedMedia;
		} //SetShowDragMediaTip
		
		// Protected Methods (3) 

		/// <summary>
		/// OnDeviceConnectionFailed
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">member DevicePin</param>
		protected virtual void OnDeviceConnectionFailed( object sender, DeviceStatusEventArgs e )
		{
			// A failed acquire can leave the device count unchanged or lower, so the tip is
			// recomputed here as on connect and disconnect.
			SetShowDragMediaTip();
		} //OnDeviceConnectionFailed

		/// <summary>
		/// OnDeviceDisconnected
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">member DevicePin</param>
		protected virtual void OnDeviceDisconnected( object sender, DeviceStatusEventArgs e )
		{
			SetShowDragMediaTip();
		} //OnDeviceDisconnected

		/// <summary>
		/// OnDeviceConnected
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">member DevicePin</param>
		protected virtual void OnDeviceConnected( object sender, DeviceStatusEventArgs e )
		{
			SetShowDragMediaTip();
		} //OnDeviceConnected

		// Private Methods (2) 

		/// <summary>
		/// SubscribeToEvents
		/// </summary>
		private void SubscribeToEvents()
		{
			DeviceService.DeviceConnected += OnDeviceConnected;
			DeviceService.DeviceDisconnected += OnDeviceDisconnected;
			DeviceService.DeviceAcquireFailed += OnDeviceConnectionFailed;
			// This handler is on the desktop node rather than the device service, so it must be
			// removed in UnsubscribeFromEvents as well or the node keeps this controller alive.
			Api.NodeRegistry.Desktop.UserHasCopiedMediaChangedEvent += OnUserHasCopiedMediaSettingChanged;
		} //SubscribeToEvents

		/// <summary>
		/// UnsubscribeFromEvents
		/// </summary>
		private void UnsubscribeFromEvents()
		{
			DeviceService.DeviceConnected -= OnDeviceConnected;
			DeviceService.DeviceDisconnected -= OnDeviceDisconnected;
			DeviceService.DeviceAcquireFailed -= OnDeviceConnectionFailed;
			Api.NodeRegistry.Desktop.UserHasCopiedMediaChangedEvent -= OnUserHasCopiedMediaSettingChanged;
		} //UnsubscribeFromEvents

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="isDisposing">bool</param>
		protected override void Dispose( bool isDisposing )
		{
			if ( isDisposing )
			{
				// Handlers are detached only on an explicit dispose, before the base class
				// releases its own resources.
				UnsubscribeFromEvents();
			}

			base.Dispose( isDisposing );
		} //Dispose
		#endregion Methods

		/// <summary>
		/// OnUserHasCopiedMediaSettingChanged
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">event args.</param>
		private void OnUserHasCopiedMediaSettingChanged(object sender, System.EventArgs e)
		{
			SetShowDragMediaTip();
		}//OnUserHasCopiedMediaSettingChanged
	}
}
