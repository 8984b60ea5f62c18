/*
 * Declares a read-only Listener property of type WindowsMediaPlayerListener and a ListenerCreated
 * event that carries plain EventArgs, so a consumer can read the current listener or subscribe to
 * that event.
 */
using CalneVio.Common.Global;
using Torrora.Media.Sync;
using Torrora.Media.Sync.MusicImport;
using Torrora.Media.Sync.SyncEngine;
using System;
using System.Windows.Forms;
using Torrora.Media.FileSystem;
using CalneVio.Services.Device.Remote;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media.DataAccess.DbHelper;
using MediaSource = Torrora.Media.MediaSource;
using Torrora.Media.Device;
using Torrora.Media.Playlist;
using Torrora.Media.Source.WindowsMedia;
using CalneVio.Services.Common.Scheduler;

namespace Torrora.Media.Sync
{
    public interface IWindowsMediaPlayerUpdateHelper
    {
        #region Properties

        WindowsMediaPlayerListener Listener { get; }
        
        #endregion

        #region Events
        event EventHandler ListenerCreated;

        #endregion
    }
}
