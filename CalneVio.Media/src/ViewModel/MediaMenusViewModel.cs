using System.Windows.Input;
using Torrora.Common.Utilities;
using CalneVio.Media.Controllers;
using CalneVio.Common.ViewModel;
using Torrora.Media.MobileMediaSync;

namespace CalneVio.Media.ViewModel
{
	public class MediaMenusViewModel : ViewModelBase
	{
		private bool _importITunesAlbumArtVisible;
		private WifiServerStatus _wifiServerStatus;
		/// <summary>
		/// Wireless sync starts enabled until the controller says otherwise.
		/// </summary>
		private bool _wifiServerEnabled = true;
		private bool _wifiServerVisibility;
		private bool _isMediaSharingVisible;

		/// <summary>
		/// Create media menus view-model.
		/// </summary>
		public MediaMenusViewModel () { Controller = new MediaMenusController ( this ); }

		/// <summary>
		/// Gets or sets sync media command.
		/// </summary>
		public ICommand SyncMediaCommand { get; internal set; }

		/// <summary>
		/// Gets or sets import iTunes album art command.
		/// </summary>
		public ICommand ImportITunesAlbumArtCommand { get; internal set; }

		/// <summary>
		/// Gets or sets enable wifi sync command.
		/// </summary>
		public ICommand EnableWifiSyncCommand { get; internal set; }

		/// <summary>
		/// Gets or sets the wireless sync status.
		/// </summary>
		public WifiServerStatus WirelessSyncStatus
		{
			get { return _wifiServerStatus; }
			set
			{
				_wifiServerStatus = value;
				OnPropertyChanged ( "WirelessSyncStatus" );
			}
		}

		/// <summary>
		/// Gets or sets import iTunes album art visibility.
		/// </summary>
		public bool ImportITunesAlbumArtVisible
		{
			get { return _importITunesAlbumArtVisible; }
			internal set
			{
				_importITunesAlbumArtVisible = value;
				// Setting the separator only raises its change notice; its getter mirrors this
				// flag, so the separator shows exactly when the import item does.
				ToolsMediaSeparatorVisible = value;
				OnPropertyChanged ( "ImportITunesAlbumArtVisible" );
			}
		}

		/// <summary>
		/// Gets or sets tools media separator visibility.
		/// </summary>
		public bool ToolsMediaSeparatorVisible
		{
			// Has no field of its own; any value passed to the setter is ignored.
			get { return ImportITunesAlbumArtVisible; }
			set { OnPropertyChanged ( "ToolsMediaSeparatorVisible" ); }
		}

		/// <summary>
		/// Gets or sets controller.
		/// </summary>
		private MediaMenusController Controller { get; set; }

		/// <summary>
		/// Gets or sets the wifi server visibility.
		/// </summary>
		public bool WirelessSyncStatusVisible
		{
			get { return _wifiServerVisibility; }
			set
			{
				_wifiServerVisibility = value;
				OnPropertyChanged ( "WirelessSyncStatusVisible" );
			}
		}

		/// <summary>
		/// Gets or sets the wifi server enabled state.
		/// </summary>
		public bool WirelessSyncStatusEnabled
		{
			get { return _wifiServerEnabled; }
			set
			{
				_wifiServerEnabled = value;
				OnPropertyChanged ( "WirelessSyncStatusEnabled" );
			}
		}

		/// <summary>
		/// Gets or sets the visibility of media sharing.
		/// </summary>
		public bool IsMediaSharingVisible
		{
			get { return _isMediaSharingVisible; }
			set
			{
				_isMediaSharingVisible = value;
				OnPropertyChanged ( "IsMediaSharingVisible" );
			}
		}

		/// <summary>
		/// Dispose this instance.
		/// </summary>
		protected override void Dispose ( bool disposing )
		{
			// The controller and command are only released on an explicit dispose, not from a
			// finalizer path.
			if ( disposing )
			{
				( (DisposableBase) Controller ).Dispose ();
				// Dropping the command reference releases whatever it holds; the other commands
				// are left as they are.
				ImportITunesAlbumArtCommand = null;
			}
			base.Dispose ( disposing );
		}
	}
}
