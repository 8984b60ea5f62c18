using System.Collections.Generic;

using Torrora.Common.Utilities;

namespace CalneVio.Services.Tasks
{
    /// <summary>
    /// This is the default implementation of an ICancelable
    ///     interface.  It can be added as a handler for task
    ///     cancel operations.
    /// </summary>
    public class CancelToken : ICancelable
    {
        #region Fields
        protected readonly object _cancellingLock = new object();
        /// <summary>
        /// Children are kept after a cancel, so a second Cancel call does not reach them again; the
        /// state flag guards against that.
        /// </summary>
        private readonly IList<ICancelable> _children = new List<ICancelable>();
        protected bool _isCancelRequested;
        #endregion

        #region Properties
        public bool IsCancelRequested
        {
            get
            {
                lock (_cancellingLock)
                {
                    return _isCancelRequested;
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This function is a utility that we can use for the
        ///     most primitive of blocking and/or long running
        ///     operations.
        /// </summary>
        /// <exception cref="Torrora.Common.Utilities.ThreadCancelledException">If canceled.</exception>
        public void ThrowIfCancelRequested()
        {
            lock (_cancellingLock)
            {
                if (_isCancelRequested)
                {
                    throw new ThreadCancelledException();
                }
            }
        }

        /// <summary>
        /// Add a child to be notified if we are canceled.
        /// </summary>
        /// <param name="child">The child that we want to notify.</param>
        public void AddChild(ICancelable child)
        {
            Validate.ParamNotNull(child, "child");
            // The child is cancelled outside the lock so that its own Cancel cannot run while this
            // token's lock is held.
            var isChildRequestedToCancelInParent = false;
            lock (_cancellingLock)
            {
                _children.Add(child);
                // A child added after cancellation is cancelled immediately rather than being left
                // waiting for a signal that already fired.
                if (_isCancelRequested)
                {
                    isChildRequestedToCancelInParent = true;
                }
            }
            if (isChildRequestedToCancelInParent)
            {
                child.Cancel();
            }
        }

        /// <summary>
        /// Cancels all children.
        /// </summary>
        public virtual void Cancel()
        {
            IList<ICancelable> children;
            lock (_cancellingLock)
            {
                // Cancel is idempotent; only the first call sets the flag and notifies children.
                if (_isCancelRequested)
                {
                    return;
                }
                _isCancelRequested = true;
                if (_children != null)
                {
                    // Children are copied under the lock and cancelled outside it, so a child's
                    // Cancel cannot deadlock against this token or change the list during
                    // enumeration.
                    children = new List<ICancelable>(_children);
                }
                else
                {
                    children = new List<ICancelable>();
                }
            }
            foreach (ICancelable child in children)
            {
                child.Cancel();
            }
        }
        #endregion
    }
}
