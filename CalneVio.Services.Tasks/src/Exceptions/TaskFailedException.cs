/*
 * Exception carrying a message with the underlying failure attached as its inner exception.
 */
using System;

namespace CalneVio.Services.Tasks.Exceptions
{
    public sealed class TaskFailedException : Exception
    {
        public TaskFailedException(string message, Exception original) : base(message, original)
        {
        }
    }
}
