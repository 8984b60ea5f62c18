using System.Runtime.InteropServices;
using Torrora.Common.Utilities;

namespace CalneVio.Services.BesMailServer
{
    /// <summary>
    /// Describes the email configuration for the BES user profile belonging
    /// to the currently configured email client.
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Gets or sets an automatic signature to be added after emails composed
        /// in client.
        /// </summary>
        /// <value>The auto signature.</value>
        string AutoSignature
        {
            get;
            set;
        }

        /// <summary>
        /// Gets whether this MailServer configuration has an auto signature policy.
        /// Implementations of ISession.GetConfiguration should set this property.
        /// It is a convenience method to remain consistent with the Email profile controller.
        /// </summary>
        /// <value><see langword="true"/> if BES user has auto signature policy;
        /// otherwise, <see langword="false"/>.</value>
        bool HasAutoSignaturePolicy
        {
            // U1 marshals the bool as a single byte across the managed and native boundary instead
            // of the default four-byte BOOL.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets the name of service being used by MSEM.
        /// I.e. with MAPI, this is the name of the Exchange Server
        /// service the currently selected profile belongs to.
        /// </summary>
        /// <value>The name of the service being used by MSEM.</value>
        string ServiceName { get; set;}

        /// <summary>
        /// Gets the service UID being used by MSEM.
        /// I.e. with MAPI, this is the UID for the messaging service the
        /// currently selected profile belongs to.
        /// </summary>
        /// <value>The service UID being used by MSEM.</value>
        string ServiceUID { get; }

        /// <summary>
        /// Gets or sets whether saving sent items to the
        /// Mobile Folder of the sender's mailbox is enabled.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if Sent items are enabled. <see langword="false"/> otherwise.
        /// </value>
        bool IsSentItemsSaveEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets the id of the user that this configuration
        /// defines.
        /// </summary>
        uint UserId { get; }

        /// <summary>
        /// Gets whether the current E2E service connection is a server
        /// supporting S/MIME (i.e. Exchange Server).
        /// </summary>
        bool IsSMIMEEnabledServer
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets whether this configuration corresponds with a user that has exported their
        /// S/MIME certificate data to their mobile device.
        /// </summary>
        bool IsDeviceSMIMECapable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }


        /// <summary>
        /// S/MIME user certificate data. If empty or null, certificate data is ignored.
        /// </summary>
        byte[] UserCertificateData
        {
            // Write-only: a caller hands certificate data in but cannot read it back through this
            // interface.
            set;
        }

        /// <summary>
        /// Gets the Email address of the primary SMPT address for this profile.
        /// </summary>
        string EmailAddress { get; }

        /// <summary>
        /// Saves the configuration settings that were modified to the registry.
        /// </summary>
        void Save();
    }

}
