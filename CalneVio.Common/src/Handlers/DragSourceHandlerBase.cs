using System;
using System.Windows;
using Torrora.Common.Utilities.Events;

namespace CalneVio.Common.Handlers
{
    /// <summary>
    /// Base of the drag sources: DragSourceBehavior attaches the handler when a drag starts (and
    /// gets the data to drag) and releases it when the drag ends.
    /// </summary>
    public abstract class DragSourceHandlerBase : IDragSourceHandler
    {
        private readonly Func<bool> _dragEnabled;
        private bool _isAttached;

        protected DragSourceHandlerBase(Func<bool> dragEnabled)
        {
            _dragEnabled = dragEnabled;
        }

        public event EventHandler Attached;

        public event EventHandler Released;

        public abstract System.Runtime.InteropServices.ComTypes.IDataObject AttachHandler();

        public abstract void ReleaseHandler();

        public abstract object DragSource { get; set; }

        /// <summary>Setting it raises Attached (true) or Released (false).</summary>
        public bool IsAttached
        {
            get { return _isAttached; }
            protected set
            {
                if (_isAttached == value)
                {
                    return;
                }
                _isAttached = value;
                Eventer.Raise(this, value ? Attached : Released);
            }
        }

        /// <summary>True when no delegate was given, else what the delegate answers.</summary>
        public bool DragEnabled
        {
            get { return _dragEnabled == null || _dragEnabled(); }
        }

        public FrameworkElement DragIllustration { get; set; }

        public virtual DragDropEffects DragDropEffects
        {
            get { return DragDropEffects.Copy | DragDropEffects.Move; }
        }
    }
}
