/*
 * Enumerates three string-return kinds, numbered from 0 to 2.
 */
namespace Torrora.Common.Filesystem.Shell
{
    public enum StrretType
    {
        StrretWstr	= 0,
        StrretOffset	= 1,
        StrretCstr	= 2
    }
}
