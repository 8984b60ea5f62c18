/*
 * Gives the configuration service for one device: each access to DeviceTime first runs the
 * validator check inherited from InternalDeviceServiceValidator and then throws
 * NotImplementedException, so reading or writing the device time never returns a value.
 */
#region Using Directives
using System;
using Microsoft.Practices.Unity;

using NativeDevice;
#endregion

namespace CalneVio.Services.Device.Configuration
{
    #region class ConfigurationServiceImpl
    unsafe class ConfigurationServiceImpl : InternalDeviceServiceValidator, IConfigurationService
    {
        private DeviceInternal m_device;


        public ConfigurationServiceImpl( IDeviceServiceValidator serviceValidator, DeviceInternal device )
            : base( serviceValidator )
        {
            m_device = device;
        }

       #region IConfigurationService Members

        public DateTime DeviceTime
        {
            get
            {
                // The validator check runs before the throw, so whatever ValidateService does on
                // an invalid service happens before NotImplementedException is raised.
                ValidateService();
                throw new NotImplementedException("ConfigurationService::DeviceTime::get");
            }
            set
            {
                ValidateService();
                throw new NotImplementedException("ConfigurationService::DeviceTime::set");
            }
        }


        #endregion
    }
    #endregion
}
