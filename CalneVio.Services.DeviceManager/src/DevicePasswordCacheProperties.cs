using System;
using System.Security;

namespace CalneVio.Services.DeviceManager
{
    /// <summary>
    /// Class that represents the block data password properties for a device
    /// </summary>
    internal class DevicePasswordCacheProperties
    {
        internal DevicePasswordCacheProperties(SecureString password)
        {
            this.Password = password;
            // Default value is 0, so that entering the password won't expire 
            // But incase there is a ITPolicy which gives a value <> 0, then that value will be used
            this.ITPolicyExpiry = 0;
            // The expiry clock starts at construction; it restarts only if LastRetrivedTime is set
            // again.
            this.LastRetrivedTime = DateTime.Now;
        }

        internal SecureString Password { get; set; }
        internal int ITPolicyExpiry { get; set; }
        internal DateTime LastRetrivedTime { get; set; }
        internal bool IsPasswordExpired
        {
            get { return PasswordCacheExpired(this.LastRetrivedTime, this.ITPolicyExpiry); }
        }

        private bool PasswordCacheExpired(DateTime startTime, int iTPolicyExpiry)
        {
            // Zero means no policy limit, so the cached password never expires.
            if (iTPolicyExpiry == 0)
            {
                return false;
            }

            TimeSpan diff = DateTime.Now.Subtract(startTime);
            // Expiry is inclusive and measured in whole policy minutes, e.g. a limit of 5 expires
            // the password once 5.0 minutes have passed since LastRetrivedTime.
            if (diff.TotalMinutes >= iTPolicyExpiry)
            {
                return true;
            }

            return false;
        }
    }
}
