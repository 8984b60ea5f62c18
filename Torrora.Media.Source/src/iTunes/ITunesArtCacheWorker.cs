/*
 * Fills the album art cache from iTunes as a single Task operation. The run starts the adapter and
 * reads the stored album art info, keyed by track id. For each track it works out a shared art
 * file path from the artist and album, saves the artwork into a staging folder and scales it. A
 * per-run dictionary of path to size stops tracks from the same album being fetched twice. After
 * the loop it writes the updated info, moves the staged files into the art folder and raises
 * Complete with a status. The adapter is released on every exit path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Logging;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;
using CalneVio.Services.Tasks;
using Torrora.Media.Music;
using Torrora.Media.Images;
using Torrora.Media.DataAccess.Accessors;
namespace Torrora.Media.Source.iTunes
{
	/// <summary>
	/// This class will:
	///		a. Initialize iTunesAdapter (i.e. get hooks to the commobject)
	///		b. Call the Itunesadapter to get the original images associated with each song in the media library/playlist.
	///		c. Create a cached copy of the image based off the paths that the cache says ex. (cached/iTunes/Artist/Album.jpg)
	///		d. Call ReleaseItunesAdapter.
	/// </summary>
	public class ITunesArtCacheWorker : Task
	{
		/// <summary>
		/// Supplies the reader for the stored album art info and the writer that replaces it at the
		/// end of a run.
		/// </summary>
		private readonly AccessorFactoryAlbumArt _albumArtAccessFactory;

		private readonly IITunesAdapter _adapter;
		/// <summary>
		/// Staging folder whose files are moved into the art folder, after which the folder is
		/// deleted, once a run gets past the track loop.
		/// </summary>
		private readonly IFolderPath _tmpArtFolder;

		private readonly IEnumerable<IMusicTrack> _musicTracks;
		/// <summary>
		/// Denominator for progress reports, passed in separately because an IEnumerable carries no
		/// count.
		/// </summary>
		private readonly int _trackCount;
		/// <summary>
		/// Static, so every worker instance writes to the same cache folder.
		/// </summary>
		private static readonly IFolderPath __artFolder = MediaSyncConstantFolders.UserMediaSyncArtCache;

		/// <summary>
		/// Event for users to listen to when they need to maintain the progress of the copy process.
		/// </summary>
		public event EventHandler<CacheProgressUpdateArgs> ReportProgress;

		public event EventHandler<CacheWorkerEventArgs> Complete;

		internal ITunesArtCacheWorker(IITunesAdapter adapter, IMusicLibrary musicLibrary) : this(adapter, musicLibrary.Tracks, musicLibrary.TrackCount, new AccessorFactoryAlbumArt(new AccessorFilePaths()))
		{}

		internal ITunesArtCacheWorker(IITunesAdapter adapter, IList<IMusicTrack> musicTracks) : this(adapter, musicTracks, musicTracks.Count, new AccessorFactoryAlbumArt(new AccessorFilePaths()))
		{}

		/// <summary>
		/// Both internal constructors funnel here; registering OnDoWork as the task's operation
		/// makes running the task perform one caching pass.
		/// </summary>
		private ITunesArtCacheWorker(IITunesAdapter adapter, IEnumerable<IMusicTrack> musicTracks, int trackCount, AccessorFactoryAlbumArt albumArtAccessFactory) : base("Art Cache Worker", LogManager.Logger)
		{
			_albumArtAccessFactory = albumArtAccessFactory;
			_adapter = adapter;
			_musicTracks = musicTracks;
			_trackCount = trackCount;
			_tmpArtFolder = __artFolder.Combine<IFolderPath>("tmp");
			AddOperation(OnDoWork);
		}

		/// <summary>
		/// Flag used to skip update checks when populating the album art cache.
		/// </summary>
		private bool _checkForUpdates = true;

		/// <summary>
		/// Method called by the background worker to do work - in this case loading up the N track 
		/// library
		/// </summary>
		public void OnDoWork()
		{
            try
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALBUM_ART_CACHE, "Beginning Album Art caching process...");

                try
                {
                    // Must succeed before any track is touched; on failure the run ends with
                    // ITUNES_COM_BUSY_FAILURE, and the finally block still releases the adapter.
                    _adapter.InitializeItunesAdapter();
                }
                catch (ITunesAdapterInitializationException)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALBUM_ART_CACHE, "Failed to aquire the iTunes COM after a couple attempts.");

                    this.Complete(this, new CacheWorkerEventArgs(CacheStatus.ITUNES_COM_BUSY_FAILURE));
                    return;
                }

				// Both folders are created up front so that the saves into staging and the final
				// moves have a target.
				__artFolder.EnsureExists();
                _tmpArtFolder.EnsureExists();

				AlbumArtInfoReader reader = _albumArtAccessFactory.GetAlbumArtInfoReader();

				// UpdateAlbumArtInfo removes each track it handles from this dictionary, so the
				// entries left after the loop are the ones to carry over unchanged.
				IDictionary<IntegerTrackId, AlbumArtInfo> existingAlbumArtInfo = reader.Read();
				AlbumArtInfoWriter albumArtInfoWriter = _albumArtAccessFactory.GetAlbumArtInfoWriter();

				CacheProgressUpdateArgs args = new CacheProgressUpdateArgs();
				args.CurrentFileCount = 0;
				args.TotalFileCount = _trackCount;

				// Maps each art path already handled in this run to its size, with 0 meaning no
				// artwork. Example: three tracks of one album cause one save; the second and third
				// find the path here and only update their info.
				Dictionary<IFilePath, long> cache = new Dictionary<IFilePath, long>();

				foreach (IMusicTrack track in _musicTracks)
				{
					// Cancellation is checked once per track; returning here skips saving the info
					// and moving staged files, while the finally block still releases the adapter.
					if (IsCancelRequested)
					{
						this.Complete(this, new CacheWorkerEventArgs(CacheStatus.CANCELLED));
						return;
					}

					this.ReportProgress(args.CurrentFileCount/args.TotalFileCount*100, args);

					try
					{
						// The counter moves on for every track, including those skipped below.
						args.CurrentFileCount++;
                        args.CurrentFileHasArt = false;
                        IFilePath artPath;

						// Tracks without an album have no art path and add nothing to the cache or
						// the info.
						if (!TryGetArtFilePath(track, out artPath))
						{
							continue;
						}

						IntegerTrackId id = track.Id;
						long cachedSize;

						if (cache.TryGetValue(artPath, out cachedSize))
						{
							UpdateAlbumArtInfo(albumArtInfoWriter, id, cachedSize, existingAlbumArtInfo);
							continue;
						}

						// Size of the art already in the cache, falling back to a copy left in the
						// staging folder; it is compared with the new size later to decide whether
						// the art changed.
						if (!artPath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.WhenStale, out cachedSize))
						{
							_tmpArtFolder.Combine<IFilePath>(artPath.FileName).TryGetFileSizeInBytes(FileInfoRefreshPolicy.WhenStale, out cachedSize);
						}

						// With update checks off, existing art of nonzero size is reused without
						// asking iTunes.
						if (! _checkForUpdates && cachedSize != 0)
						{
							cache.Add(artPath, cachedSize);
							UpdateAlbumArtInfo(albumArtInfoWriter, id, cachedSize, existingAlbumArtInfo);
						    continue;
						}

					    IFilePath tmpArtPath;
					    try
						{
							// Building the staging path can throw PathTooLongException; such
							// tracks are logged and skipped.
							IFolderPath tmpArtPathParent = artPath.Parent.Combine<IFolderPath>("tmp");
							tmpArtPath = tmpArtPathParent.Combine<IFilePath>(artPath.FileName);
						}
						catch (PathTooLongException e)
						{
							LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_FILE_COPY_PATHTOOLONG_ERROR);
							continue;
						}
						try
						{
							// False means the adapter found no track or no artwork for this id.
							// Recording size 0 marks the path as done, so later tracks of the
							// album skip the lookup, and it drops any stored info for this track.
							if (! SaveArtworkToFile(track, tmpArtPath))
							{
								cache.Add(artPath, 0);
								UpdateAlbumArtInfo(albumArtInfoWriter, id, 0, existingAlbumArtInfo);
								continue;
							}
						}
						catch (COMException e)
						{
							LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_ITUNES_COM_ERROR);
							continue;
						}
						catch (NotImplementedException e)
						{
							LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_ALBUM_ART_CACHE);
							continue;
						}
						catch (PathTooLongException e)
						{
							LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_FILE_COPY_PATHTOOLONG_ERROR);
							continue;
						}

						try
						{
							// Overwrites the staged file with a scaled 256 by 256 version. On an
							// image format or GDI+ failure the track is skipped without adding the
							// path to the cache, so a later track of the same album tries again.
							ImageUtilities.GetScaledImage(tmpArtPath, 256, 256).Save(tmpArtPath.OriginalPath);
						}
						catch (InvalidImageFormatException e)
						{
							LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_INVALID_IMAGE_FORMAT);
							continue;
						}
                        catch (ExternalException e)
                        {
                            LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_INVALID_IMAGE_FORMAT);
                            continue;
                        }
						long newSize;
						tmpArtPath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.WhenStale, out newSize);

						// Only a changed size counts as new art: the info entry is rewritten and
						// progress is reported. When the sizes are equal, the track's old entry
						// stays in existingAlbumArtInfo and is written back unchanged after the
						// loop.
						if (cachedSize != newSize)
						{
							args.CurrentSize += newSize;
                            args.CurrentFileHasArt = true;
							UpdateAlbumArtInfo(albumArtInfoWriter, id, newSize, existingAlbumArtInfo);
                            args.TotalFilesWithAlbumArt++;
							this.ReportProgress(args.CurrentFileCount/args.TotalFileCount*100, args);
						}

						// The path was absent at the cache lookup above, so Add does not meet a
						// duplicate key.
						cache.Add(artPath, newSize);
						Stats.ReportAlbumArtAdded();
					}
                    catch (COMException e)
                    {
                        // Only a busy iTunes aborts the run; any other COM error drops this track
                        // and the loop goes on.
                        if (e.Message.Contains("application is busy"))
                        {
                            LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_ITUNES_COM_ERROR);
                            this.Complete(this, new CacheWorkerEventArgs(CacheStatus.ITUNES_COM_BUSY_FAILURE));
                            return;
                        }
                    }
					catch (ArgumentException e)
					{
						// An argument error whose message mentions a tag aborts the run and
						// discards everything staged so far; other argument errors skip only this
						// track.
						if (e.Message.Contains("tag"))
						{
						    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_ITUNES_COM_ERROR);
							_tmpArtFolder.TryDelete(FolderDeleteOptions.AllFilesAndFolders);
							this.Complete(this, new CacheWorkerEventArgs(CacheStatus.ITUNES_COM_BUSY_FAILURE));
							return;
						}
					}
				}

				// The entries left here belong to tracks that were not handled this run or whose
				// art size did not change; writing them back keeps them in the saved info.
				foreach (AlbumArtInfo info in existingAlbumArtInfo.Values)
				{
					albumArtInfoWriter.Append(info);
				}

				albumArtInfoWriter.Save();

				// Staged files reach the art folder only now, after the info has been saved.
				foreach (IFilePath child in _tmpArtFolder.GetChildFiles())
				{
					IFilePath destination = __artFolder.Combine<IFilePath>(child.FileName);
					child.TryMove(destination);
				}
				_tmpArtFolder.TryDelete(FolderDeleteOptions.AllFilesAndFolders);

                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALBUM_ART_CACHE, "Album Art caching process is complete.");

				CacheWorkerEventArgs eventArgs = new CacheWorkerEventArgs(CacheStatus.SUCCESS);
				this.Complete(this, eventArgs);
			}
            catch (COMException e)
            {
                // COM errors raised outside the per-track handler also end the run with
                // ITUNES_COM_BUSY_FAILURE.
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_ITUNES_COM_ERROR);
                this.Complete(this, new CacheWorkerEventArgs(CacheStatus.ITUNES_COM_BUSY_FAILURE));
                return;
            }
			finally
			{
				// Runs on every exit path, including the early returns for cancel, busy and
				// initialization failure.
				_adapter.ReleaseItunesAdapter();
			}
		}

		/// <summary>
		/// Removing the id first keeps the write-back loop after the track loop from adding a
		/// second, stale entry for the track. A size of 0 or less appends nothing, so a track
		/// without art drops out of the info. A positive size is passed for both size arguments.
		/// </summary>
		private void UpdateAlbumArtInfo(AlbumArtInfoWriter albumArtInfoWriter, IntegerTrackId persistentId, long size, IDictionary<IntegerTrackId, AlbumArtInfo> existingAlbumArtInfo)
		{
			if (existingAlbumArtInfo.ContainsKey(persistentId))
			{
				existingAlbumArtInfo.Remove(persistentId);
			}

			if (size > 0)
			{
				albumArtInfoWriter.Append(persistentId, false, size, size);
			}
		}

		/// <summary>
		/// The file name is built from the artist and album names alone, so all tracks of one
		/// artist and album share one art file.
		/// </summary>
		private static bool TryGetArtFilePath(IMusicTrack track, out IFilePath path)
		{
			if (track.Album == null)
			{
				path = null;
				return false;
			}

			path = __artFolder.Combine<IFilePath>(ITunesHelper.GetArtFileName(track.Artist.Name, track.Album.Name));
			return true;
		}

		/// <summary>
		/// This is to try ItuneAdapter.GetArtwork() for the artwork of track.
		/// </summary>
		/// <param name="artPath">A path the artwork will be put in.</param>
		private bool SaveArtworkToFile(IMusicTrack track, IFilePath artPath)
		{
			// Looks the track up by id through the adapter. If the track or its artwork is
			// missing, the method returns false without writing anything; otherwise it returns the
			// adapter's save result.
			ITunesTrack smallTrack = this._adapter.GetTrack(track.Id);

			if (smallTrack == null || smallTrack.ArtworkIsNull)
			{
				return false;
			}

			return smallTrack.TrySaveArtworkToFile(artPath.OriginalPath);
		}
	}
}
