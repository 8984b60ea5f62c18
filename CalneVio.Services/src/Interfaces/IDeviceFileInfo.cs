/*
 * Read-only view of a device file: names, modification time in two forms, size, attribute bits,
 * and its root's space figures.
 */
namespace CalneVio.Services.Interfaces
{
    public interface IDeviceFileInfo
    {
        string Name { get; }
        string Path { get; }
        string FullPath { get; }
        string Modified { get; }
        ulong Modified64 { get; }
        ulong Size { get; }
        uint Attributes { get; }
        ulong RootTotalSpace { get; }
        ulong RootFreeSpace { get; }
        ulong RootMaxFileSize { get; }
    }
}
