/*
 * Keeps one TargetListViewModel per device pin. A view model is built the first time its pin is
 * requested, using the node that the shared NodeRegistry returns for that pin. The same instance
 * is handed back on later calls until RemoveTargetListViewModel disposes it. The registry itself
 * is resolved once in the constructor from MediaSyncApplication.Resolver, so the resolver must be
 * configured before this class is constructed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using CalneVio.Media.ViewModel;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media
{
    public class TargetListViewModelRegistry : DisposableBase
    {
        private readonly IDictionary<UInt32, TargetListViewModel> _targetListViewModels;
        private readonly NodeRegistry _nodeRegistry;

        public TargetListViewModelRegistry()
        {
            _nodeRegistry = MediaSyncApplication.Resolver.Resolve<NodeRegistry>();
            _targetListViewModels = new Dictionary<UInt32, TargetListViewModel>();
        }

        internal TargetListViewModel GetTargetListViewModel(UInt32 devicePin)
        {
            TargetListViewModel targetListViewModel;

            // On a miss the view model is created and cached, so repeated calls with the same pin
            // return one shared instance.
            if (!_targetListViewModels.TryGetValue(devicePin, out targetListViewModel))
            {
                targetListViewModel = new TargetListViewModel(_nodeRegistry.GetNode(devicePin));
                _targetListViewModels.Add(devicePin, targetListViewModel);
            }

            return targetListViewModel;
        }

        internal void RemoveTargetListViewModel(UInt32 devicePin)
        {
            TargetListViewModel targetListViewModel;

            // Unknown pins are ignored. A later GetTargetListViewModel for a removed pin builds a
            // fresh view model.
            if (_targetListViewModels.TryGetValue(devicePin, out targetListViewModel))
            {
                _targetListViewModels.Remove(devicePin);
                targetListViewModel.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                // Disposes every cached view model. The map itself is not cleared.
                foreach( var targetListViewModel in _targetListViewModels.Values )
                {
                    targetListViewModel.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
