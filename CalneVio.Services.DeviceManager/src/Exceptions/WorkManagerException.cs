/*
 * Two exception types that carry only a reason message. Neither has an access modifier, so both
 * are internal to this assembly.
 */
using System;

namespace CalneVio.Services.DeviceManager.Exceptions
{
    class DeviceInUseException : Exception
    {
        public DeviceInUseException(string reason) : base(reason)
        {
        }
    }

    class DeviceNotAcquiredException : Exception
    {
        public DeviceNotAcquiredException(string reason) : base(reason)
        {
        }
    }
}
