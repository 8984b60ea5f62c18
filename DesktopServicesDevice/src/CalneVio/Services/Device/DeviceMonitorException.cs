/*
 * Defines the exception raised for device-monitoring failures. It carries a DeviceMonitorErrorCode
 * alongside the message. When only a message is given, the code keeps its field default, Error.
 */
using System.Windows.Forms;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Device;
using CalneVio.Services.Logging;
using Microsoft.Win32;
using CalneVio.Services.FileSystem;
using CalneVio.Services.Device.Interfaces;

namespace CalneVio.Services.Device
{
    internal class DeviceMonitorException : DeviceServiceException
    {
        public DeviceMonitorException(string err, DeviceMonitorErrorCode error)
            : base(err)
        {
            m_errorCode = error;
        }

        /// <summary>
        /// The field initializer runs before either constructor body, so the two-argument
        /// constructor overwrites this default.
        /// </summary>
        private DeviceMonitorErrorCode m_errorCode = DeviceMonitorErrorCode.Error;

        public DeviceMonitorException(string err)
            : base(err)
        {
        }

        public DeviceMonitorErrorCode ErrorCode
        {
            get
            {
                return m_errorCode;
            }
        }
    }
}
