/*
 * File description laid out for native interop. Flags tells which of the later fields hold valid
 * data. The fields are packed in declaration order with no padding, so the managed struct matches
 * the native layout byte for byte.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Torrora.Common.Utilities.Native.FileSystem
{
    /// <summary>
    /// Pack = 1 removes alignment padding between fields; CharSet.Auto marshals FileName as Unicode
    /// on current Windows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct FileDescriptor
    {
        public FileDescriptorFlags Flags;
        public Guid ClassId;
        public Size FileIconSize;
        public Point Point;
        public uint FileAttributes;
        public FILETIME CreationTime;
        public FILETIME LastAccessTime;
        public FILETIME LastWriteTime;
        /// <summary>
        /// High and low 32-bit halves of one 64-bit size: high 1 and low 5 give 4294967301 bytes.
        /// </summary>
        public uint FileSizeHigh;
        public uint FileSizeLow;
        /// <summary>
        /// Stored inline as a fixed 260-character buffer, not as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string FileName;
    }

    [Flags]
    public enum FileDescriptorFlags
    {
        ClassId = 0x00000001,
        SizePoint = 0x00000002,
        Attributes = 0x00000004,
        CreationTime = 0x00000008,
        AccessTime = 0x00000010,
        WriteTime = 0x00000020,
        /// <summary>
        /// These aliases share a bit with WriteTime and FileSize, so testing either name checks the
        /// same flag.
        /// </summary>
        LastWriteTime = WriteTime,
        WriteTimePresent = WriteTime,
        SizePresent = FileSize,
        FileSize = 0x00000040,
        ProgressUI = 0x00004000,
        LinkUI = 0x00008000,
    }
}
