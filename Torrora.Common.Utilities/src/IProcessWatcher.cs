/*
 * Contract for observing a process: start and termination events, the current running state, and
 * disposal.
 */
using System;
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Utilities
{
    public interface IProcessWatcher : IDisposable
    {
        event EventHandler Started;
        event EventHandler Terminated;
        bool IsRunning { get; }
    }
}
