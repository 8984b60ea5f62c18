/*
 * Hosts a zero-sized Windows Media Player ActiveX control inside this user control and turns four
 * of its change events (media collection, playlist collection, playlist and media) into calls to
 * one callback. StartMediaPlayerUpdates wraps the callback in four handlers and creates the host.
 * Once the host attaches its interfaces, the handlers are subscribed and WmpControlReady is
 * raised. StopMediaPlayerUpdates unsubscribes the handlers and disposes the host.
 */
using System;
using System.Threading;
using Torrora.Common.Utilities.Events;
using System.Windows.Forms;
using Torrora.Common.Utilities;
using WMPLib;

namespace Torrora.Media.Source.WindowsMedia
{
  public class WindowsMediaPlayerListener : UserControl
  {
    private _WMPOCXEvents_MediaCollectionChangeEventHandler _mediaCollectionChange;
    private _WMPOCXEvents_PlaylistChangeEventHandler _playlistChange;
    private _WMPOCXEvents_PlaylistCollectionChangeEventHandler _playlistCollectionChange;
    private _WMPOCXEvents_MediaChangeEventHandler _mediaChange;
    private WindowsMediaPlayer _remoteWMP;
    private RemoteWindowsMediaPlayer _remoteWMPAxHost;

    /// <summary>Raised once the hosted player has attached its interfaces and sends its events.</summary>
    public event EventHandler WmpControlReady;

    /// <summary>
    /// Hosts the player control; each library change the player reports calls the watcher's callback
    /// (ApplicationMonitorEventArgs.Method).
    /// </summary>
    public void StartMediaPlayerUpdates(ApplicationMonitorEventArgs applicationMonitorEventArgs)
    {
      // The callback is captured once; each handler below drops its event's arguments and just
      // invokes it, so every kind of change reaches the caller the same way.
      ThreadStart changed = applicationMonitorEventArgs.Method;
      _mediaCollectionChange = () => changed();
      _playlistCollectionChange = () => changed();
      _playlistChange = (item, change) => changed();
      _mediaChange = item => changed();
      CreateWmpControl();
    }

    public void StopMediaPlayerUpdates()
    {
      if (_remoteWMPAxHost != null)
      {
        RemoveWMPControl();
      }
    }

    public WindowsMediaPlayer WmpControl
    {
      get
      {
        // This is null while no host exists, and also null if the hosted object is not a
        // WindowsMediaPlayer.
        return _remoteWMPAxHost != null ? _remoteWMPAxHost.GetOcx() as WindowsMediaPlayer : null;
      }
    }

    #region WMPControl Creation and Removal
    private void CreateWmpControl()
    {
      // Calling this again while a host exists creates no second control.
      if (_remoteWMPAxHost == null)
      {
        _remoteWMPAxHost = new RemoteWindowsMediaPlayer();
        _remoteWMPAxHost.AttachInterfacesComplete += RemoteWmpAxHostAttachInterfacesComplete;
        // Zero width and height keep the player out of sight while it is still parented to this
        // control through Controls.
        _remoteWMPAxHost.Width = 0;
        _remoteWMPAxHost.Height = 0;
        Controls.Add(_remoteWMPAxHost);
      }
    }

    private void RemoteWmpAxHostAttachInterfacesComplete(object sender, EventArgs e)
    {
      _remoteWMP = _remoteWMPAxHost.GetOcx() as WindowsMediaPlayer;
      // The handlers are subscribed and the ready event raised only if the hosted object is a
      // WindowsMediaPlayer; otherwise _remoteWMP stays null and WmpControlReady is never raised.
      if (_remoteWMP != null)
      {
        _remoteWMP.MediaCollectionChange += _mediaCollectionChange;
        _remoteWMP.PlaylistCollectionChange += _playlistCollectionChange;
        _remoteWMP.PlaylistChange += _playlistChange;
        _remoteWMP.MediaChange += _mediaChange;
        this.Raise(WmpControlReady);
      }
    }

    private void RemoveWMPControl()
    {
      // _remoteWMP is null if the interfaces never attached, and in that case only the host itself
      // is torn down.
      if (_remoteWMP != null)
      {
        _remoteWMP.MediaCollectionChange -= _mediaCollectionChange;
        _remoteWMP.PlaylistCollectionChange -= _playlistCollectionChange;
        _remoteWMP.PlaylistChange -= _playlistChange;
        _remoteWMP.MediaChange -= _mediaChange;
        _remoteWMP = null;
      }
      // The host is unhooked, removed and disposed, and the field is cleared so that a later
      // StartMediaPlayerUpdates builds a new one.
      _remoteWMPAxHost.AttachInterfacesComplete -= RemoteWmpAxHostAttachInterfacesComplete;
      this.Controls.Remove(_remoteWMPAxHost);
      _remoteWMPAxHost.Dispose();
      _remoteWMPAxHost = null;
    }
    #endregion
  }
}
