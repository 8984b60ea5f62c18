/*
 * Carries a changed relationship key's previous and new value, so a handler can re-key its index
 * entry.
 */
using System;

namespace Torrora.Media.Sync.SyncEngine
{
    internal class SyncRelationshipChangedEventArgs<T> : EventArgs
    {
        internal SyncRelationshipChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        internal T OldValue { get; set; }

        internal T NewValue { get; set; }
    }
}
