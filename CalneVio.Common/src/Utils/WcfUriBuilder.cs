/*
 * Builds a per-user named-pipe WCF address: fixed base, class name, lowercased user name.
 */
using System;

namespace CalneVio.Common.Utils
{
    public static class WcfUriBuilder
    {
        public static Uri GenerateUri(string className)
        {
            return new Uri(string.Format("{0}{1}/{2}", "net.pipe://localhost/10.0/", className, Environment.UserName.ToLowerInvariant()));
        }
    }
}
