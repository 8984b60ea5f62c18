using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using CalneVio.Services.Interfaces.BesIntegration;
using System.Runtime.InteropServices;

namespace CalneVio.Services.BesMailServer
{
    /// <summary>
    /// Describes the interface used for various tasks pertaining to the mail server.
    /// This is a singleton interface that describes BESMSM.
    /// </summary>
    public interface IBesMailServerManager
    {
        /// <summary>
        /// Gets the mail server types supported by the system.
        /// </summary>
        /// <param name="includeUnavailable">Whether unavailable types are included.</param>
        /// <returns>The mail server types.</returns>
        IList<MailServerType> GetMailServerTypes([MarshalAs(UnmanagedType.U1)]Boolean includeUnavailable);

        /// <summary>
        /// Creates a session for the given mail server type.
        /// </summary>
        /// <param name="type">The mail server type.</param>
        /// <param name="registrySettingsPath">Path to the registry settings for MSEM.</param>
        /// <returns>The session.</returns>
        ISession CreateSession(MailServerType type, String registrySettingsPath);
    }
}
