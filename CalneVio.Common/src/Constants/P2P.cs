/*
 * Nests constant identifiers for peer-to-peer services and holds one service name, for remote
 * access.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExcludeAttribute]    
    public static class P2P
    {
        public static class Services
        {
            public const string RemoteAccess = @"torrora::remote_access";
        }
    }
}
