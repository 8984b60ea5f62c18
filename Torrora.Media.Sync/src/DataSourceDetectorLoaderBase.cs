using Torrora.Common.Utilities;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using CalneVio.Common.Global;
using Torrora.Media.Source;
using Torrora.Media.Source.DesktopThumbnailDb;
using Torrora.Media.Sync.SyncNodes;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// This is the base class for classes that load data source detectors for nodes.
    /// </summary>
    public abstract class DataSourceDetectorLoaderBase : DisposableBase
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly INode _sourceNode;

        #endregion // Fields

        #region Constructor
        
        /// <summary>
        /// The container may be null, in which case EventAggregator stays null for the derived
        /// loaders.
        /// </summary>
        protected DataSourceDetectorLoaderBase(IUnityContainer container, INode sourceNode)
        {
            if (container != null)
            {
                _eventAggregator = container.Resolve<IEventAggregator>();
            }

            _sourceNode = sourceNode;
        }

        #endregion // Constructor

        #region Internal methods

        /// <summary>
        /// Actually load the data source detectors of the source node for the derived classes.
        /// </summary>
        internal abstract void Load();

        #endregion // Internal methods

        #region Properties overrides

        protected IEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
        }

        protected INode SourceNode
        {
            get { return _sourceNode; }
        }
        
        #endregion // Properties overrides

    }
}
