/*
 * Option flags for an event throttler, and the contract for the args it merges; each flag is its
 * own power of two, so options combine with bitwise OR.
 */
using System;

namespace Torrora.Common.Utilities.Events
{
    [Flags]
    public enum EventThrottlerFlags
    {
        /// <summary>
        /// None, zero, selects no option.
        /// </summary>
        None = 0,
        ThrottlingDisabled = 1,
        InitialCountOverride = 2,
        FireImmediatelyWhenIdle = 4,
        AbsoluteTime = 8,
        DelayInitialEvent = 16,
        IgnoreDuplicates = 32,
        RaiseChangesOnEdges = 64,
        RaisePeriodically = 128,
        UseIdleRate = 256
    }

    /// <summary>Event args that an EventThrottler folds together into one raised event.</summary>
    public interface ICombinedEventArgs<T>
    {
        void Combine(T args);

        int Count { get; }

        bool CombineAndCommit { get; }
    }
}
