/*
 * Watches one dependency property on one object through a DependencyPropertyDescriptor
 * value-changed hook and forwards each change as PropertyChanged, with the target as sender.
 * Changes that arrive while any lock from ReenterentLock is still undisposed are dropped. Locks
 * are counted, so nested locks keep suppressing until the last one is disposed. Dispose removes
 * the hook.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace CalneVio.Common.Framework
{
    /// <summary>
    /// Raises PropertyChanged when a dependency property of an object changes, except while a
    /// ReenterentLock is held (changes made by the listener itself).
    /// </summary>
    public class PropertyMonitor : IDisposable
    {
        private readonly DependencyObject _target;
        private readonly DependencyPropertyDescriptor _descriptor;
        /// <summary>
        /// Number of undisposed locks; it is changed only through Interlocked.
        /// </summary>
        private int _lockCount;

        public PropertyMonitor(DependencyObject target, DependencyProperty property)
        {
            _target = target;
            _descriptor = DependencyPropertyDescriptor.FromProperty(property, target.GetType());
            _descriptor.AddValueChanged(target, OnValueChanged);
        }

        public event EventHandler PropertyChanged;

        /// <summary>Suppresses PropertyChanged until the returned lock is disposed.</summary>
        public IDisposable ReenterentLock
        {
            // Each read creates and counts a new lock, so every read of this property must be
            // disposed.
            get { return new Lock(this); }
        }

        public void Dispose()
        {
            _descriptor.RemoveValueChanged(_target, OnValueChanged);
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            // A change made while locked is not replayed after the lock is released.
            if (_lockCount > 0)
            {
                return;
            }
            EventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(_target, e);
            }
        }

        private sealed class Lock : IDisposable
        {
            private PropertyMonitor _monitor;

            public Lock(PropertyMonitor monitor)
            {
                _monitor = monitor;
                Interlocked.Increment(ref monitor._lockCount);
            }

            public void Dispose()
            {
                // Exchange clears the reference, so disposing a lock twice decrements the count
                // only once.
                PropertyMonitor monitor = Interlocked.Exchange(ref _monitor, null);
                if (monitor != null)
                {
                    Interlocked.Decrement(ref monitor._lockCount);
                }
            }
        }
    }
}
