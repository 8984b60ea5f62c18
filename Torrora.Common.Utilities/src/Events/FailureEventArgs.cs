using System;

namespace Torrora.Common.Utilities.Events
{
    /// <summary>
    /// Carries the description of a failure to the handlers of a failure event.
    /// </summary>
    public class FailureEventArgs<T> : EventArgs
    {
        public FailureEventArgs(T failure)
        {
            Failure = failure;
        }

        public T Failure { get; private set; }
    }
}
