using System;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using iTunesLib;

namespace Torrora.Media.Source.iTunes
{
	/// <summary>
	/// This is used in order to tell when changes happen for the iTunes 
	/// library and respond appropriately. It can respond to any number of
	/// different things from changes to the library (eg updating ratings
	/// and playcounts etc.) to art changes.
	/// </summary>
	internal sealed class ITunesApiDataSourceChangeWatcher : DisposableBase, IDataSourceChangeWatcher
	{
		private bool _enableRaisingEvents;
		private readonly DisposableCom.Typed<iTunesApp> _itunesD;

		public event EventHandler DataSourceChanged;

		/// <summary>
		/// Starting a disposed watcher fails validation. Stopping one does not.
		/// </summary>
		public void Start()
		{
			Validate.NotDisposed(this);
			_enableRaisingEvents = true;
		}

		public void Stop()
		{
			_enableRaisingEvents = false;
		}

		/// <summary>
		/// Listeners are notified only while the watcher is started. The artwork handling below
		/// runs either way.
		/// </summary>
		private void OnDatabaseChanged(object deletedObjectIDs, object changedObjectIDs)
		{
			EventHandler handler = DataSourceChanged;
			if (_enableRaisingEvents && handler != null)
			{
				handler(this, EventArgs.Empty);
			}
			// Each row carries the four parts of an object id in columns 0 to 3, as
			// GetITObjectByID expects.
			object[,] changedIDArray = changedObjectIDs as object[,];
			if (changedIDArray != null)
			{
				for (int i = 0; i < changedIDArray.GetLength(0); i++)
				{
					try
					{
						object raw = _itunesD.Com.GetITObjectByID((int)changedIDArray[i, 0], (int)changedIDArray[i, 1],
																  (int)changedIDArray[i, 2], (int)changedIDArray[i, 3]);
						IITTrack track = raw as IITTrack;
						// Only tracks whose first artwork entry is JPEG are saved.
						if (track != null && track.Artwork[1].Format == ITArtworkFormat.ITArtworkFormatJPEG)
						{
							track.Artwork[1].SaveArtworkToFile(@"C:\art\" + track.Index + ".jpg");
						}
					}
					catch( Exception ex)
					{	
                        LogManager.UsageLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_ALBUM_ART_CACHE);
					}
				}
			}
		}
	}
}
