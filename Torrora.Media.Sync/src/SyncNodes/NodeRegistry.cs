using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Media.Device;
using Torrora.Media.Source;

namespace Torrora.Media.Sync.SyncNodes
{
    /// <summary>
    /// Abstracts away the internals of whether the desktop and each device is a node in the discovery/sync 
    /// framework.
    /// This class simplifies the SyncEngine code since all requests can 
    /// be passed through NodeRegistry.
    /// </summary>
    public class NodeRegistry : DisposableBase
    {
        #region Fields

        /// <summary>
        /// To allow the contents of this field to be thread safe, it should only be 
        /// accessed while holding <see cref="_nodeLock" />.
        /// </summary>
        private readonly Dictionary<IGallaViaInfo, DeviceNode> _deviceSyncNodes;

        /// <summary>
        /// Always present, unlike device nodes, and never removed; GetNode returns it for pin zero.
        /// </summary>
        private readonly DesktopNode _desktopSyncNode;
        private readonly object _nodeLock = new object();

        /// <summary>
        /// Null until StartUp runs; Stop relies on that to know nothing was started.
        /// </summary>
        private CancellationTokenSource _startupCancelationTokenSource;

        private Task _startupTask;

        #endregion

        #region Construction/Disposal

        public NodeRegistry(IUnityContainer container)
        {
            // The helper is registered before the desktop node is built, so DesktopNode can
            // resolve it from the container.
            Validate.AssertNotNull(container);

            container.RegisterInstance(new ImportFolderInfoHelper());
            
            _desktopSyncNode = new DesktopNode(container);
            _deviceSyncNodes = new Dictionary<IGallaViaInfo, DeviceNode>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while other threads
        /// register or unregister devices.
        /// </summary>
        private IDictionary<IGallaViaInfo, DeviceNode> DeviceNodes
        {
            get
            {
                IDictionary<IGallaViaInfo, DeviceNode> syncNodes;
                lock (_nodeLock)
                {
                    syncNodes = new Dictionary<IGallaViaInfo, DeviceNode>(_deviceSyncNodes);
                }

                return syncNodes;
            }
        }

        /// <summary>
        /// Registers the specified device node for its device, replacing any node previously
        /// registered for the same device.
        /// </summary>
        /// <param name="deviceSyncNode">The <see cref="DeviceNode"/> instance to register.</param>
        public void Register(DeviceNode deviceSyncNode)
        {
            Validate.AssertNotNull(deviceSyncNode);
            lock (_nodeLock)
            {
                // The indexer overwrites, so a second registration for the same device replaces
                // the earlier node without disposing it.
                _deviceSyncNodes[deviceSyncNode.Device] = deviceSyncNode;
            }
        }
        /// <summary>
        /// Removes and returns the node for the device, or null if none was registered; the caller
        /// then owns the returned node.
        /// </summary>
        public DeviceNode Unregister(IGallaViaInfo deviceInfo)
        {
            Validate.AssertNotNull(deviceInfo);
            DeviceNode deviceSyncNode;
            lock (_nodeLock)
            {
                if (_deviceSyncNodes.TryGetValue(deviceInfo, out deviceSyncNode))
                {
                    _deviceSyncNodes.Remove(deviceInfo);
                }
            }
            return deviceSyncNode;
        }

        /// <summary>
        /// Whenever possible, the sync engine should refer to the desktop's nodes using
        /// this property (instead of going through the <see cref="GetNode"/> method or <see cref="NodeRegistry.DeviceNodes"/> ).
        /// </summary>
        public DesktopNode Desktop
        {
            get { return _desktopSyncNode; }
        }

        /// <summary>
        /// Returns <c>true</c> if the <see cref="_deviceSyncNodes"/> has an entry for the specified
        /// device.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool IsDeviceNodeAvailable(IGallaViaInfo info)
        {
            DeviceNode deviceSyncNode;
            bool isAvailable;
            lock (_nodeLock)
            {
                isAvailable = _deviceSyncNodes.TryGetValue(info, out deviceSyncNode);
            }
            return isAvailable;
        }

        /// <summary>
        /// Reads a copy of the dictionary taken under the node lock, like the other accessors.
        /// </summary>
        public List<IGallaViaInfo> GetConnectedDevices()
        {
            return new List<IGallaViaInfo>(DeviceNodes.Keys.Where(d => d.AssociatedDevice.IsConnected));
        }


        /// <summary>
        /// Returns the <see cref="DeviceNode"/>
        /// </summary>
        /// <param name="info"></param>
        /// <returns>The <see cref="DeviceNode"/> associated to the specified <see cref="IGallaViaInfo"/>.</returns>
        /// <exception cref="InvalidOperationException">Thrown when no node is registered for the device.</exception>
        public DeviceNode GetDeviceNode(IGallaViaInfo info)
        {
            DeviceNode deviceSyncNode;
            lock (_nodeLock)
            {
                // Throws rather than returning null, so check IsDeviceNodeAvailable first when the
                // device may not be registered.
                if (_deviceSyncNodes.TryGetValue(info, out deviceSyncNode) == false)
                {
                    throw new InvalidOperationException("SyncNode not found for: " + info);
                }
            }
            return deviceSyncNode;
        }


        /// <summary>
        /// Pin zero means the desktop. For any other pin, returns the matching device node, or null
        /// if none matches.
        /// </summary>
        public INode GetNode(uint devicePin)
        {
            if (devicePin == 0U)
            {
                return Desktop;
            }

            return DeviceNodes.Values.FirstOrDefault(deviceNode => deviceNode.Device.Pin.Equals(devicePin));
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Initializes the media sources after which properties can be accessed.
        /// </summary>
        /// <param name="desktopMediaSources">the desktop media sources to initialize</param>
        public void Initialize( MediaSource[] desktopMediaSources )
        {
            _desktopSyncNode.Initialize( desktopMediaSources );
        }

        /// <summary>
        /// Starts loading the desktop data sources asynchronously, so it is important to call it after
        /// other initialization is complete.
        /// </summary>
        public void StartUp()
        {
            // A new token source is made on each call; Stop cancels only the most recent one.
            _startupCancelationTokenSource = new CancellationTokenSource();
            CancellationToken token = _startupCancelationTokenSource.Token;

            // The media sources must be saved in an IEnumerable<T> (list), and cannot be accessed from the
            // delegate because the delegate is executing asynchronously.
            IEnumerable<MediaSource> desktopMediaSources = _desktopSyncNode.MediaSources;
            // ReSharper disable PossibleMultipleEnumeration - false positive (<see cref="desktopMediaSources"/> is a static list)
            _startupTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    // Each source loads on its own worker with the shared token, so a cancel stops
                    // the loads that are still pending.
                    Parallel.ForEach(desktopMediaSources,
                        mediaSource => _desktopSyncNode.LoadDataSource(mediaSource, token));
                }
                catch (OperationCanceledException)
                {
                    // Nothing to do -- the task was cancelled near shutdown
                }
            });
            // ReSharper restore PossibleMultipleEnumeration
        }

        public void Stop()
        {
            // If this is null, StartUp() was never called, so there is nothing to stop.
            //
            if (_startupCancelationTokenSource == null)
            {
                return;
            }
            _startupCancelationTokenSource.Cancel();
            try
            {
                // Waits at most two seconds, so shutdown is not held up by a load that ignores the
                // token.
                _startupTask.Wait(TimeSpan.FromSeconds(2));
            }
            catch (AggregateException)
            {
                // OK -- _startupTask threw an exception from a parallel task (fine, because we are shutting
                // down)
            }
        }

        #endregion

        #region Property overrides

        #endregion

        #region DisposableBase

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stop comes first so no load is still running while the nodes it writes to are
                // being disposed.
                Stop();
                _desktopSyncNode.Dispose();
                DisposeDeviceNodes();
            }
            base.Dispose(disposing);
        }

        private void DisposeDeviceNodes()
        {
            // The nodes are disposed and the map cleared; after this, lookups find no devices.
            foreach (KeyValuePair<IGallaViaInfo, DeviceNode> pair in _deviceSyncNodes)
            {
                pair.Value.Dispose();
            }

            _deviceSyncNodes.Clear();
        }

        #endregion
    }
}
