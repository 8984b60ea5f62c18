/*
 * An exception type with no members of its own, carrying an optional reason as its message.
 */
using System;

namespace Torrora.Common.Utilities
{
    public class ThreadCancelledException : Exception
    {
        public ThreadCancelledException()
        {
        }

        public ThreadCancelledException(string reason)
            : base(reason)
        {
        }
    }
}
