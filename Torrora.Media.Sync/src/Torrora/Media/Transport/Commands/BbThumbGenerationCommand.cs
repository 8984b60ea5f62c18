/*
 * Rebuilds the BBThumbs.dat metadata file in a device folder after a sync. Execute loads the
 * existing entries if the file exists, has a subclass add or merge entries for the selected items,
 * drops entries for unselected paths, and writes the result back. The music subclass fills track
 * tags such as title, album, artist and duration. The picture subclass attaches a JPEG thumbnail
 * taken from the item, the device copy or the source file. Both subclasses also carry progress
 * settings for IProgressDefinition.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Format.BBThumbsMetadata;
using Torrora.Media.Images;
using Torrora.Media.Music;

namespace Torrora.Media.Transport.Commands
{
	public abstract class BbThumbGenerationCommand : DataCommand
	{
		private readonly IFolderPath _deviceBbThumbsFolderPath;
		/// <summary>
		/// This is the BBThumbs.dat file inside the folder given to the constructor.
		/// </summary>
		protected readonly IFilePath _deviceBbThumbsPath;

		protected readonly IDictionary<IMediaItem, IFilePath> _selectedItems;
		protected readonly IDictionary<IMediaRef, IFilePath> _unselectedItems;
		protected readonly IntegerLibraryId _libraryId;
		protected readonly bool _entriesUseTimeOffsets;

		/// <summary>
		/// LocationA and LocationB name the same file, because the command reads that file and
		/// rewrites it in place.
		/// </summary>
		public override ILocation LocationA
		{
			get { return new FileLocation(_deviceBbThumbsPath); }
		}

		public override ILocation LocationB
		{
			get { return new FileLocation(_deviceBbThumbsPath); }
		}

		/// <summary>
		/// No single media item belongs to the command, so the base receives a null media ref. The
		/// folder, library id and selected items must be non-null.
		/// </summary>
		public BbThumbGenerationCommand(IFolderPath deviceBbThumbsFolderPath, bool entriesUseTimeOffsets, IntegerLibraryId libraryId,
			IDictionary<IMediaItem, IFilePath> selectedItems, IDictionary<IMediaRef, IFilePath> unSelectedItems,
			DataTransportConnectionManager connectionManager)
			: base((IMediaRef)null, connectionManager)
		{
			Validate.ParamNotNull(deviceBbThumbsFolderPath, "deviceBbThumbsFolderPath");
			Validate.ParamNotNull(libraryId, "libraryId");
			Validate.ParamNotNull(selectedItems, "selectedItems");

			_deviceBbThumbsFolderPath = deviceBbThumbsFolderPath;
			_deviceBbThumbsPath = _deviceBbThumbsFolderPath.Combine<IFilePath>("BBThumbs.dat");
			_entriesUseTimeOffsets = entriesUseTimeOffsets;
			_libraryId = libraryId;
			_selectedItems = selectedItems;
			_unselectedItems = unSelectedItems;
		}

		public override DataTransportStatus Execute()
		{
			// The dictionary starts empty, so with no file on the device only the subclass's new
			// entries get written.
			IDictionary<string, MetaDataFileEntry> entries = new Dictionary<string, MetaDataFileEntry>();

			if (_deviceBbThumbsPath.Exists)
			{
				MetaDataFileReader reader = new MetaDataFileReader();
				entries = reader.ReadMetaDataFile(_deviceBbThumbsPath);
			}

			// An exception from the subclass stops its loop over selected items at that item, but
			// the removals and the write below still run.
			try
			{
				SetEntryAttributesForMediaItem(entries);
			}
			catch (Exception)
			{
				// the process should still complete even if the update fails.
				// just means the bbthumbs.dat may be out of sync.
			}

			// Removal runs after the subclass step, so entries it just added can be removed as
			// well.
			foreach (IFilePath deselectedPath in _unselectedItems.Values)
			{
				MetaDataFileEntry.RemoveEntry(deselectedPath, entries);
			}
			MetaDataFileWriter writer = new MetaDataFileWriter(MetaDataConstants.CurrentVersion);
			// When no entries remain, the writer is not called and the status is Success, so any
			// existing file is left as it was.
			bool wroteSuccessfully = (entries.Count == 0 || writer.WriteEntriesToFile(entries, _deviceBbThumbsPath));
			return wroteSuccessfully ? new DataTransportStatus(DataTransportStatus.StatusMessage.Success) :
				new DataTransportStatus(DataTransportStatus.StatusMessage.WriteFailure);
		}

		protected abstract void SetEntryAttributesForMediaItem(IDictionary<string,MetaDataFileEntry> entries);
	}

	public class BbThumbGenerationCommandForMusic : BbThumbGenerationCommand, IProgressDefinition
	{
		public BbThumbGenerationCommandForMusic(IFolderPath deviceBbThumbsFolderPath, bool entriesUseTimeOffsets,
			IntegerLibraryId libraryId, IDictionary<IMediaItem, IFilePath> selectedItems, IDictionary<IMediaRef, IFilePath> unSelectedItems,
			DataTransportConnectionManager connectionManager,
			CopyEventArgs.CopyType copyType, int progressTickRate = 0, int transformTicks = 0)
			: base(deviceBbThumbsFolderPath, entriesUseTimeOffsets, libraryId, selectedItems, unSelectedItems, connectionManager)
		{
			ProgressType = copyType;
			ProgressTicks = progressTickRate;
			TransformTicks = transformTicks;
		}

		/// <summary>
		/// Only music tracks whose device file exists get an entry; every other item is skipped.
		/// </summary>
		protected override void SetEntryAttributesForMediaItem(IDictionary<string, MetaDataFileEntry> entries)
		{
			foreach (KeyValuePair<IMediaItem, IFilePath> mapping in _selectedItems)
			{
				IMusicTrack track = mapping.Key as IMusicTrack;
				if (track == null) continue;

				IFilePath path = _selectedItems[track];
				if (path.Exists == false) continue;

				MetaDataFileEntry entryToAdd = new MetaDataFileEntry(path, _libraryId.AsInt64, 2, _entriesUseTimeOffsets);

				// Duration is stored a factor of 1000 finer than milliseconds: a 215-second track
				// gives 215000 ms and a Duration of 215000000.
				long lengthMs = track.LengthInSecs * 1000;
				ulong length = (ulong) (lengthMs * 1000);
				entryToAdd.Title = track.Title;
				entryToAdd.Album = track.Album.Name;
				entryToAdd.Artist = track.Artist.Name;
				entryToAdd.Duration = length;
				entryToAdd.Genre = track.Genre.Name;
				entryToAdd.SetTrackNumber(track.TrackNumber, track.TrackCount);
				// The disc number is set only when a disc count is known, but the track number is
				// always set.
				if (track.DiscCount > 0)
				{
					entryToAdd.SetDiscNumber(track.DiscNumber, track.DiscCount);
				}
				// This only ever sets the flag to true; otherwise it keeps whatever value the
				// entry's constructor gave it.
				if (track.CopyAlbumArt)
				{
					entryToAdd.AlbumArtExists = track.CopyAlbumArt;
				}
				entryToAdd.HasDrm = track.HasDRM;
				// This hands the new entry and the shared dictionary to
				// ReconcileNewAndExistingEntries, which combines it with any entry already there
				// for the path; Execute later writes that dictionary.
				entryToAdd.ReconcileNewAndExistingEntries(path, entries);
			}
		}

		public CopyEventArgs.CopyType ProgressType { get; set; }

		public int ProgressTicks { get; set; }

		public int TransformTicks { get; set; }
	}

	public class BbThumbGenerationCommandForPictures : BbThumbGenerationCommand, IProgressDefinition
	{
		private readonly uint _thumbnailHeight;
		private readonly uint _thumbnailWidth;
		private readonly bool _useDestinationToCreateThumb;

		public BbThumbGenerationCommandForPictures(IFolderPath deviceBbThumbsFolderPath, bool entriesUseTimeOffsets,
			IntegerLibraryId libraryId, IDictionary<IMediaItem, IFilePath> selectedItems, IDictionary<IMediaRef, IFilePath> unSelectedItems,
			uint thumbnailHeight, uint thumbnailWidth, DataTransportConnectionManager connectionManager, bool useDestinationToCreateThumb,
			CopyEventArgs.CopyType copyType, int progressTickRate, int transformTicks)
			: base(deviceBbThumbsFolderPath, entriesUseTimeOffsets, libraryId, selectedItems, unSelectedItems, connectionManager)
		{
			// Both sizes must be above zero. They are later cast to int for scaling and recorded
			// as the entry's thumbnail size.
			Validate.ParamGreaterThanZero(thumbnailHeight, "thumbnailHeight");
			Validate.ParamGreaterThanZero(thumbnailWidth, "thumbnailWidth");

			ProgressType = copyType;
			ProgressTicks = progressTickRate;
			TransformTicks = transformTicks;

			_thumbnailHeight = thumbnailHeight;
			_thumbnailWidth = thumbnailWidth;
			_useDestinationToCreateThumb = useDestinationToCreateThumb;
		}

		protected override void SetEntryAttributesForMediaItem(IDictionary<string, MetaDataFileEntry> entries)
		{
			foreach (KeyValuePair<IMediaItem, IFilePath> mapping in _selectedItems)
			{
				IFsdsFileItem fileItem = mapping.Key as IFsdsFileItem;
				if (fileItem == null) continue;

				IFilePath path = mapping.Value;
				if (path.Exists == false) continue;

				MetaDataFileEntry entryToAdd = new MetaDataFileEntry(path, _libraryId.AsInt64, 1, _entriesUseTimeOffsets);
				// Thumbnail sources are tried in this order: the item's in-memory thumbnail saved
				// as JPEG, then a scaled image from the device copy when
				// _useDestinationToCreateThumb is set, and otherwise a scaled image from the
				// source file.
				if (fileItem.Thumbnail != null)
				{
					using (MemoryStream ms = new MemoryStream())
					{
						fileItem.Thumbnail.Save(ms, ImageFormat.Jpeg);
						entryToAdd.ThumbnailImage = ms.ToArray();
						ms.Close();
					}
				}
				else if (_useDestinationToCreateThumb)
				{
					// Only OutOfMemoryException is caught here; other errors reach Execute's catch
					// and stop the remaining items.
					try
					{
						entryToAdd.ThumbnailImage = ImageUtilities.GetScaledImageStream(path, (int)_thumbnailWidth, (int)_thumbnailHeight).ToArray();
					}
					catch (OutOfMemoryException)
					{
						// the entry is still written, just without a thumbnail image.
					}
				}
				else
				{
					// There is no catch here, so a failure while reading the source file ends this
					// loop and leaves later items without entries.
					entryToAdd.ThumbnailImage = ImageUtilities.GetScaledImageStream(fileItem.FilePath, (int)_thumbnailWidth, (int)_thumbnailHeight).ToArray();
				}
				// The size is recorded even when no image was produced.
				entryToAdd.ThumbnailHeight = _thumbnailHeight;
				entryToAdd.ThumbnailWidth = _thumbnailWidth;
				entryToAdd.ReconcileNewAndExistingEntries(path, entries);
			}
		}

		public CopyEventArgs.CopyType ProgressType { get; set; }

		public int ProgressTicks { get; set; }

		public int TransformTicks { get; set; }
	}
}
