using System;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Base of the disposable classes: Dispose runs Dispose(true) once and suppresses finalization;
    /// subclasses release their resources in an override of Dispose(bool).
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        public bool IsDisposed { get; private set; }

        protected DisposableBase()
        {
        }

        /// <summary>The form CalneVioHelper.Common's DesktopHelperWatcher calls (base(null)); the argument is not used.</summary>
        protected DisposableBase(object owner)
        {
        }

        /// <summary>
        /// Set as soon as Dispose is called, while Dispose(bool) is still running.
        /// </summary>
        public bool IsDisposeRequested { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposeRequested = true;
            Dispose(true);
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }

    public static class DisposableBaseExtensions
    {
        /// <summary>Throws ObjectDisposedException when the object has been disposed.</summary>
        public static void NotDisposed(this DisposableBase obj)
        {
            if (obj.IsDisposed)
            {
                throw new ObjectDisposedException(obj.GetType().Name);
            }
        }
    }
}
