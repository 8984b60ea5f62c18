/*
 * Flags choose which embedded data to read, combinable with OR; the provider reads that data from
 * a file item or returns a default value.
 */
using System;

using Torrora.Media;

namespace CalneVio.Media.Controllers.Common
{
    [Flags]
    public enum EmbeddedInfoType
    {
        None = 0x00,
        Thumbnail = 0x01,
        DateTaken = 0x02
    }

    public interface IEmbeddedInfoProvider
    {
        EmbeddedInfo GetEmbeddedInfo(IFsdsFileItem fileItem, EmbeddedInfoType infoType);
        object GetDefault(EmbeddedInfoType infoType);
    }
}
