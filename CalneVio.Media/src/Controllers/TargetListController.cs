/*
 * Keeps a view model's list of sync target nodes current and decides whether syncing to a chosen
 * target is allowed. The constructor subscribes to device connect and disconnect events, then
 * seeds the list with the desktop node and each connected device node; later events add and remove
 * entries. A target is allowed only when it differs from the source, the pair is not
 * device-to-device, and a device target is connected and permits computer access. Dispose detaches
 * the event handlers.
 */
using System;
using System.Linq;
using CalneVio.Media.ViewModel;
using CalneVio.Services.Device;
using Torrora.Media;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.Controllers {
  internal class TargetListController : ControllerBase {
    private readonly INode _sourceNode;

    private TargetListViewModel TargetListViewModel { get; set; }

    public TargetListController ( TargetListViewModel viewModel, INode sourceNode ) : base ( viewModel ) {
      this._sourceNode = sourceNode;
      this.TargetListViewModel = viewModel;

      this.SubscribeToEvents ();

      var theDesktopNode = Api.NodeRegistry.Desktop;
      // The desktop is offered as a target only when the source is not already the desktop.
      if ( ! sourceNode.Equals ( theDesktopNode ) ) {
        this.TargetListViewModel.Devices.Add ( theDesktopNode );
      }

      foreach ( var connectedDevice in Api.NodeRegistry.GetConnectedDevices () ) {
        this.AddDeviceNode ( connectedDevice );
      }
    }

    internal bool SyncItemsCommandCanExecute ( IDevice targetDevice, MediaSource mediaSource ) {
      // A null device stands for the desktop; otherwise the node is looked up by the device PIN.
      var targetNode = targetDevice == null ? Api.NodeRegistry.Desktop : Api.NodeRegistry.GetNode ( targetDevice.PIN );

      return this.SyncItemsCommandCanExecute ( targetNode, mediaSource );
    }

    internal bool SyncItemsCommandCanExecute ( INode targetNode, MediaSource mediaSource ) {
      // For example, a device source with a device target fails here, as does a desktop source
      // with the desktop as target.
      var isValidSync = targetNode != null && !this._sourceNode.Equals ( targetNode ) && ( !( this._sourceNode is DeviceNode ) || !( targetNode is DeviceNode ) );

      if ( !isValidSync ) {
        return false;
      }

      var deviceNode = targetNode as DeviceNode;
      if ( deviceNode != null && !deviceNode.Device.AssociatedDevice.IsConnected ) {
        return false;
      }

      if ( deviceNode != null && deviceNode.Device.AssociatedDevice.IsComputerAccessDisallowed ) {
        return false;
      }

      return true;
    }

    internal bool HasSelectedItems ( System.Collections.Generic.IEnumerable<ISelectableMediaViewModel> items ) {
      return items.Any ( i => i.IsSelected );
    }

    private void OnDeviceDisconnected ( object sender, DeviceStatusEventArgs e ) {
      this.RemoveDeviceNode ( e.Device );
    }

    private void OnDeviceConnected ( object sender, DeviceStatusEventArgs e ) {
      this.AddDeviceNode ( e.Device );
    }

    private void AddDeviceNode ( IGallaViaInfo bbInfo ) {
      var node = Api.NodeRegistry.GetDeviceNode ( bbInfo );
      // When the source is itself a device, no device node is listed, which keeps to the
      // device-to-device rule in SyncItemsCommandCanExecute. The Contains check stops a device
      // that was already seeded from appearing twice when its connect event arrives.
      if ( !this.TargetListViewModel.Devices.Contains ( node ) && ! ( this._sourceNode is DeviceNode ) ) {
        this.TargetListViewModel.Devices.Add ( node );
      }
    }

    private void RemoveDeviceNode ( IGallaViaInfo bbInfo ) {
      // Entries are matched by Pin, and only the first entry with that Pin is removed.
      var deviceNode = this.TargetListViewModel.Devices.Where ( d => d.Pin == bbInfo.Pin ).FirstOrDefault ();
      if ( deviceNode != null ) {
        this.TargetListViewModel.Devices.Remove ( deviceNode );
      }
    }

    private void SubscribeToEvents () {
      DeviceService.DeviceConnected += this.OnDeviceConnected;
      DeviceService.DeviceDisconnected += this.OnDeviceDisconnected;
    }

    private void UnsubscribeFromEvents () {
      DeviceService.DeviceConnected -= this.OnDeviceConnected;
      DeviceService.DeviceDisconnected -= this.OnDeviceDisconnected;
    }

    protected override void Dispose ( bool isDisposing ) {
      // Handlers are detached only on explicit disposal, not from a finalizer.
      if ( isDisposing ) {
        this.UnsubscribeFromEvents ();
      }

      base.Dispose ( isDisposing );
    }
  }
}
