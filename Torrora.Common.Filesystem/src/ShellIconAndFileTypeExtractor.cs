using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Extract icons for a file path from the file.
    /// Returns a bitmapsource icon representing the file
    /// </summary>
    public class ShellIconAndFileTypeExtractor
    {
        #region Consts
        public const uint ShgfiIcon = 0x000000100; // get icon
        public const uint ShgfiDisplayname = 0x000000200; // get display name
        public const uint ShgfiTypename = 0x000000400; // get type name
        public const uint ShgfiAttributes = 0x000000800; // get attributes
        public const uint ShgfiIconlocation = 0x000001000; // get icon location
        public const uint ShgfiExetype = 0x000002000; // return exe type
        public const uint ShgfiSysiconindex = 0x000004000; // get system icon index
        public const uint ShgfiLinkoverlay = 0x000008000; // put a link overlay on icon
        public const uint ShgfiSelected = 0x000010000; // show icon in selected state
        public const uint ShgfiAttrSpecified = 0x000020000; // get only specified attributes
        public const uint ShgfiLargeicon = 0x000000000; // get large icon
        public const uint ShgfiSmallicon = 0x000000001; // get small icon
        public const uint ShgfiOpenicon = 0x000000002; // get open icon
        public const uint ShgfiShelliconsize = 0x000000004; // get shell size icon
        public const uint ShgfiPidl = 0x000000008; // pszPath is a pidl
        public const uint ShgfiUsefileattributes = 0x000000010; // use passed dwFileAttribute
        public const uint ShgfiAddoverlays = 0x000000020; // apply the appropriate overlays
        public const uint ShgfiOverlayindex = 0x000000040; // Get the index of the overlay

        public const uint FileAttributeDirectory = 0x00000010;
        public const uint FileAttributeNormal = 0x00000080;

        #endregion

        /// <summary>
        /// Its return value is not checked; on failure hIcon and szTypeName stay at their zeroed
        /// defaults.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SHGetFileInfo(string pathToFile, uint fileAttributes, ref Shfileinfo shellFileInfo, uint sizeFileInfo, uint flag);
        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);

        public BitmapSource ExtractSelectedIcon<T>(T path, IconType type, IconSize size) where T : IFullPath
        {
            // ShgfiUsefileattributes makes the shell go by name and attributes only, so the file
            // need not exist.
            uint flags = (ShgfiIcon | ShgfiSelected | ShgfiUsefileattributes);
            BitmapSource bitmapSource = GetBitmapSource(type, path, size, flags);

            return bitmapSource;
        }

        public BitmapSource ExtractIcon<T>(T path, IconType type, IconSize size) where T : IFullPath
        {
            uint flags = (ShgfiIcon | ShgfiUsefileattributes);
            BitmapSource bitmapSource = GetBitmapSource(type, path, size, flags);
           
            return bitmapSource;
        }

        private BitmapSource GetBitmapSource<T>(IconType type, T path, IconSize size, uint flags)
        {
            // Any icon type other than File is treated as a directory.
            uint attributes = type == IconType.File ? FileAttributeNormal : FileAttributeDirectory;

            // If it is not a file, pass dummy path
            var filePath = path as IFilePath;
            // Folders get a made-up name because, with ShgfiUsefileattributes, only the directory
            // attribute decides the icon.
            string fileName = (filePath != null) ? filePath.FileName : "dummy\\folder";
            
            // Icon size - Small (16x16) or Large (32x32)
            Shfileinfo shellFileInfo = new Shfileinfo();

            // ShgfiLargeicon is zero, so OR-ing it leaves the flags unchanged; large is simply the
            // default when the small bit is not set.
            if(size == IconSize.Large)
            {
                flags |= (ShgfiLargeicon);
            }
            else
            {
                flags |= (ShgfiSmallicon);
            }

            SHGetFileInfo(fileName, attributes, ref shellFileInfo, (uint)Marshal.SizeOf(shellFileInfo), flags);

            // The bitmap is copied out of the icon handle first, because the handle is destroyed
            // right after.
            BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHIcon(shellFileInfo.hIcon, System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            // Each SHGetFileInfo call with ShgfiIcon hands back a new icon handle that must be
            // released to avoid leaking GDI handles.
            DestroyIcon(shellFileInfo.hIcon);
            return bitmapSource;
        }

        public string ExtractFileTypeDescription(IFilePath path)
        {
            // Use the file attributes instead of filetype extension attributes and get a type description for the file
            Shfileinfo shellFileInfo = new Shfileinfo();

            SHGetFileInfo(path.FileName, ShellIconAndFileTypeExtractor.FileAttributeNormal, ref shellFileInfo, (uint) Marshal.SizeOf(shellFileInfo), (ShellIconAndFileTypeExtractor.ShgfiTypename | ShellIconAndFileTypeExtractor.ShgfiUsefileattributes));
            return shellFileInfo.szTypeName;
        }

        /// <summary>
        /// Layout and CharSet.Auto must match the native SHFILEINFO; the 260 and 80 sizes are fixed
        /// buffer lengths in that struct, and changing them breaks marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        private struct Shfileinfo
        {
            public readonly IntPtr hIcon;
            public readonly int iIcon;
            public readonly uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)] public readonly string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)] public readonly string szTypeName;
        }
    }
}
