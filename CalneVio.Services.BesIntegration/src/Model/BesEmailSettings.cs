/*
 * Adapts the BES mail-server configuration object to the IBesEmailSettings interface. Every
 * property passes straight through to the wrapped configuration, so nothing is cached and reads
 * always reflect the current configured values. The one exception is EnableAutoSignature, which is
 * computed from the policy flag rather than stored.
 */
using System.Runtime.CompilerServices;
using CalneVio.Services.BesMailServer;
using IBesEmailSettings=CalneVio.Services.Interfaces.BesIntegration.IBesEmailSettings;

namespace CalneVio.Services.BesIntegration.Model
{
    internal class BesEmailSettings : IBesEmailSettings
    {
        private IConfiguration _besConfig;

        /// <summary>
        /// The reference is stored without a null check, so a null configuration fails only when a
        /// property is first read or written.
        /// </summary>
        public BesEmailSettings(IConfiguration besConfig)
        {
            _besConfig = besConfig;
        }

        #region IBesEmailSettings Members

        public string AutoSignature
        {
            get
            {
                return _besConfig.AutoSignature;
            }
            set
            {
                _besConfig.AutoSignature = value;
            }
        }

        public bool HasAutoSignaturePolicy
        {
            get
            {
                return _besConfig.HasAutoSignaturePolicy;
            }
            set
            {
                _besConfig.HasAutoSignaturePolicy = value;
            }
        }

        public string ServiceName
        {
            get
            {
                return _besConfig.ServiceName;
            }
            set
            {
                _besConfig.ServiceName = value;
            }
        }

        /// <summary>
        /// This property is read-only here and maps onto the configuration's ServiceUID member.
        /// </summary>
        public string ServiceUid
        {
            get
            {
                return _besConfig.ServiceUID;
            }
        }

        public string EmailAddress
        {
            get
            {
                return _besConfig.EmailAddress;
            }
        }

        public bool IsSentItemsSaveEnabled
        {
            get
            {
                return _besConfig.IsSentItemsSaveEnabled;
            }
            set
            {
                _besConfig.IsSentItemsSaveEnabled = value;
            }
        }

        /// <summary>
        /// This value is derived rather than stored: it is the negation of HasAutoSignaturePolicy.
        /// Setting that property to true makes this one read false.
        /// </summary>
        public bool EnableAutoSignature
        {
            get
            {
                return !HasAutoSignaturePolicy;
            }
        }

        public bool IsSMIMEEnabledServer
        {
            get
            {
                return _besConfig.IsSMIMEEnabledServer;
            }
        }

        public bool IsDeviceSMIMECapable
        {
            get
            {
                return _besConfig.IsDeviceSMIMECapable;
            }
        }

        /// <summary>
        /// This property is write-only, and nothing in this class reads the certificate bytes back.
        /// </summary>
        public byte[] UserCertificateData
        {
            set
            {
                _besConfig.UserCertificateData = value;
            }
        }

        #endregion
    }
}
