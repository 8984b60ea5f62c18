/*
 * An InvalidOperationException subtype that carries only a reason message.
 */
using System;

namespace CalneVio.Services.Tasks.Exceptions
{
    public class TaskResultStateException : InvalidOperationException
    {
        public TaskResultStateException(string reason) : base(reason)
        {
        }
    }
}
