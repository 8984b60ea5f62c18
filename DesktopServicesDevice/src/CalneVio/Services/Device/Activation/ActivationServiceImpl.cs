/*
 * Gives activation callers a device's capabilities and service data by passing each request to the
 * device's handheld agent service. The constructor stores the device. Each getter logs the device
 * Uid at debug level, asks the device for its agent using the inherited m_validator, and requests
 * the end-user load type. No agent reference is kept between calls.
 */
using System;
using CalneVio.Services.Device.HandheldAgent;
using static CalneVio.Services.Device.LogService;

namespace CalneVio.Services.Device.Activation
{
    internal unsafe partial class ActivationServiceImpl : InternalDeviceServiceValidator, IActivationService, IDisposable
    {

        private DeviceInternal m_device;

        internal ActivationServiceImpl(IDeviceServiceValidator serviceValidator, DeviceInternal device) : base(serviceValidator)
        {
            m_device = device;

        }

        #region Disposable support

        /// <summary>
        /// Free is empty because the class holds only a managed device reference and no native
        /// memory of its own.
        /// </summary>
        private void Free()
        {
            // nothing to do here.

        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Free();
            }
        }

        #endregion

        #region Device Agent Service
        public virtual IDeviceCapabilities GetDeviceCapabilities()
        {
            IHandheldAgentService pAgent = null;
            Logger.DebugFormat("[Torrora::Desktop::Services::Device::Activation::ActivationServiceImpl::GetDeviceCapabilities|{0}] Retrieving device capabilities", m_device.Uid);
            // The agent is fetched again on every call rather than cached, so a later call always
            // goes through the device with the current validator.
            pAgent = m_device.HandheldAgentService(m_validator);
            return pAgent.GetDeviceCapabilities(HandheldAgentLoadType.HAL_END_USER);
        }

        public virtual IDeviceServiceBooks GetServiceBooks()
        {
            IHandheldAgentService pAgent = null;
            Logger.DebugFormat("[Torrora::Desktop::Services::Device::Activation::ActivationServiceImpl::GetServiceBooks|{0}] Retrieving service data", m_device.Uid);
            pAgent = m_device.HandheldAgentService(m_validator);
            return pAgent.GetDeviceServiceBooks(HandheldAgentLoadType.HAL_END_USER);
        }
        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
