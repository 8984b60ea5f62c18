/*
 * Declares a disposable music importer. ImportTracks takes folder paths and a list of device
 * imported playlists and returns a MusicImportResult. IsMediaApplicationRunning reports whether a
 * media application is running.
 */
using Torrora.Common.Filesystem;
using CalneVio.Common.Directory.DataSourceMetadataSessions;
using Torrora.Media.Device;
using Torrora.Media.Music;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Torrora.Media.ItunesPlaylists;
using Torrora.Media.Source.WindowsMedia;
using CalneVio.Services.Common.Scheduler;
using WMPLib;

namespace Torrora.Media.Sync.MusicImport
{
    public interface IMusicImporter : IDisposable
    {
        #region Properties
        bool IsMediaApplicationRunning { get; }
        #endregion

        #region Methods
        MusicImportResult ImportTracks(IEnumerable<IFolderPath> folderPaths, List<DeviceImportedPlaylist> playlists);
        #endregion
    }
}
