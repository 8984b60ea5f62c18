/*
 * Declares the path-based operations a device file system offers internally, along with its
 * encryption settings: reading file metadata, listing directories, opening read and write streams,
 * and removing, moving and copying paths.
 */
using System.Collections.Generic;
using System.IO;
using Torrora.Common.Filesystem;
using CalneVio.Services.Interfaces;

namespace CalneVio.Services.FileSystem
{
    public interface IDftpFileSystemInternal : IEncryptionSettings
    {
        void Invalidate();

        /// <summary>
        /// The bool result reports whether the stat succeeded, and the file information comes back
        /// through the ref parameter.
        /// </summary>
        bool TryGetFileStat(string path, ref IDeviceFileInfo deviceFileInfo);
        IDeviceFileInfo GetFileStat(string path);
        void SetPathAttributes(string path, ulong attributes);
        void CreateDirectory(string path);
        IDictionary<string, IDeviceFileInfo> ListDirectory(string parentDirectory);

        Stream GetFile(string path);
        Stream PutFile(string path, bool overwrite);
        bool TryRemovePath(string path);
        bool TryMovePath(string sourcePath, string destinationPath);
        void CopyFile(string sourcePath, string destinationPath);
        void GetRootInformation(ref IDeviceFileInfo deviceFileInfo);

        string RootPath { get; }
    }
}
