/*
 * Bit flags for an entry, one bit per member, combined with OR: Folder | Hidden gives 0x04 | 0x20
 * = 0x24.
 */
namespace CalneVio.Services.Interfaces
{
    using System;

    [Flags]
    public enum DfaAttributes : int
    {
        DfaRoot = 0x00000001,
        DfaFile = 0x00000002,
        DfaDirectory = 0x00000004,
        DfaNormal = 0x00000008,
        DfaReadOnly = 0x00000010,
        DfaHidden = 0x00000020,
        // Names the callers use.
        DeviceRootFlag = DfaRoot,
        Regular = DfaFile,
        Folder = DfaDirectory,
        Normal = DfaNormal,
        ReadOnly = DfaReadOnly,
        Hidden = DfaHidden
    }
}
