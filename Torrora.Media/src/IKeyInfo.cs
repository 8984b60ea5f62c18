/*
 * Settable record of an offset, a thumbnail data size and an added date, each an unsigned 64-bit
 * value.
 */
namespace Torrora.Media
{
    public interface IKeyInfo
    {
        ulong OffSet { get; set; }
        ulong ThumbnailDatSize { get; set; }
        ulong DateAdded { get; set; }
    }
}
