namespace Torrora.Media.Sync
{
    using System;

    using Torrora.Common.Utilities.Events;

    /// <summary>
    /// Defines the <see cref="SyncControllerState" /> where both device and 
    /// source are initialized. If one of them is missing, the sync can
    /// not continue.
    /// </summary>
    public class SyncControllerStateMachine
    {
        /// <summary>
        /// Guards only the state transitions; events are raised outside the lock so handlers cannot
        /// block other transitions.
        /// </summary>
        private readonly object _stateChangeLock = new object();

        private SyncControllerState _controllerState;

        public event EventHandler DestinationReady;
        public event EventHandler SourceReady;

        /// <summary>
        /// Determines whether the service is ready to sync or not.
        /// </summary>
        public bool IsServiceReady
        {
            get
            {
                // Read without the lock, so it can briefly differ from a transition that is still
                // in progress.
                return _controllerState == SyncControllerState.DestinationAndSourceReady;
            }
        }

        /// <summary>
        /// Set the destination (i.e. the client side)
        /// as ready.
        /// </summary>
        public void SetDestinationReady()
        {
            lock (_stateChangeLock)
            {
                switch (_controllerState)
                {
                    case SyncControllerState.None:
                        _controllerState = SyncControllerState.OnlyDestinationReady;
                        break;
                    case SyncControllerState.OnlySourceReady:
                        _controllerState = SyncControllerState.DestinationAndSourceReady;
                        break;
                    case SyncControllerState.OnlyDestinationReady:
                        // No change
                        break;
                    case SyncControllerState.DestinationAndSourceReady:
                        // No change
                        break;
                }
            }

            // DestinationReady is raised whenever both sides are ready, including repeat calls
            // when the state is already fully ready.
            if (IsServiceReady)
            {
                Eventer.Raise(this, DestinationReady);
            }
        }

        /// <summary>
        /// Set the source (i.e. the server side) as
        /// ready
        /// </summary>
        public void SetSourceReady()
        {
            lock (_stateChangeLock)
            {
                // OnlySourceReady has no case and is left unchanged, the same as the explicit
                // no-change cases.
                switch (_controllerState)
                {
                    case SyncControllerState.None:
                        _controllerState = SyncControllerState.OnlySourceReady;
                        break;
                    case SyncControllerState.OnlyDestinationReady:
                        _controllerState = SyncControllerState.DestinationAndSourceReady;
                        break;
                    case SyncControllerState.DestinationAndSourceReady:
                        // No change
                        break;
                }
            }

            // SourceReady is always raised, whatever the state before, and comes ahead of
            // DestinationReady.
            Eventer.Raise(this, SourceReady);

            if (IsServiceReady)
            {
                // Once both sides are ready, readiness of the source also raises DestinationReady.
                Eventer.Raise(this, DestinationReady);
            }
        }

        /// <summary>
        /// Set the destination as unready.
        /// </summary>
        public void SetDestinationUnready()
        {
            // No event is raised when the destination becomes unready.
            lock (_stateChangeLock)
            {
                switch (_controllerState)
                {
                    case SyncControllerState.OnlyDestinationReady:
                        _controllerState = SyncControllerState.None;
                        break;
                    case SyncControllerState.DestinationAndSourceReady:
                        _controllerState = SyncControllerState.OnlySourceReady;
                        break;
                    case SyncControllerState.None:
                        // No change
                        break;
                    case SyncControllerState.OnlySourceReady:
                        // No change
                        break;
                }
            }
        }
        /// <summary>
        /// Set both source and destination as unready
        /// </summary>
        public void SetAllUnready()
        {
            lock (_stateChangeLock)
            {
                _controllerState = SyncControllerState.None;
            }
        }
    }
}
