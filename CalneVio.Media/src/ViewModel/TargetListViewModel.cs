/*
 * Models the list of sync targets for a single source node. It creates a Devices collection and a
 * TargetListController given this instance and the node. The sync can-execute checks are delegated
 * to the controller. The delete checks additionally require the source to be a DeviceNode with a
 * connected work queue. The controller is disposed with the view model.
 */
using System.Collections.Generic;
using Torrora.Common.Utilities;
using CalneVio.Common.Commands;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers;
using CalneVio.Services.Device;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel
{
    public class TargetListViewModel : ViewModelBase
    {
        private readonly TargetListController _controller;

        internal TargetListViewModel(INode sourceNode)
        {
            SourceNode = sourceNode;
            // Devices is created before the controller, so it already exists when the controller
            // is constructed.
            Devices = new SafeObservableCollection<INode>();
            _controller = new TargetListController(this, sourceNode);
        }

        public bool IsDesktopNode
        {
            get { return SourceNode is DesktopNode; }
        }

        public INode SourceNode { get; private set; }
        public SafeObservableCollection<INode> Devices { get; private set; }

        internal bool SyncItemsCommandCanExecute(IDevice device, MediaSource mediaSource)
        {
            return _controller.SyncItemsCommandCanExecute(device, mediaSource);
        }

        internal bool SyncItemsCommandCanExecute(INode targetNode, MediaSource mediaSource)
        {
            return _controller.SyncItemsCommandCanExecute(targetNode, mediaSource);
        }

        internal bool DeleteItemsCommandCanExecute(IEnumerable<ISelectableMediaViewModel> selectableItems)
        {
            // Because && short-circuits, the controller's HasSelectedItems is consulted only for a
            // connected DeviceNode. Any other node type gives false.
            return SourceNode is DeviceNode
                && SourceNode.IsWorkQueueConnected
                && _controller.HasSelectedItems(selectableItems);
        }

        internal bool DeleteListCommandCanExecute()
        {
            // The same node checks as DeleteItemsCommandCanExecute, but without requiring any
            // selection.
            return SourceNode is DeviceNode
                && SourceNode.IsWorkQueueConnected;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _controller.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
