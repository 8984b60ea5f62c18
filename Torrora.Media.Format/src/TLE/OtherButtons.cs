using System;
using System.Text;

namespace Torrora.Media.Format.TLE {
	/// <summary>
	/// These values are byte field codes in the transfer format, so each member's number matters,
	/// not its name. Members without an explicit value count up from the previous one: ArtistName
	/// is 11, AlbumId 22, NewValue 81, TrackTitle 101, TrackIsPartOfCompilation 141,
	/// PlaylistChangeApplied 212 and PlaylistModificationData 228. Inserting or reordering a member
	/// inside a run shifts every later code in that run. New members are therefore only safe at the
	/// end of a run, before the next explicitly numbered member.
	/// </summary>
	public enum TLEFieldId : byte {
		Unknown,
		MediaLibrary,
		Version,
		MediaSource,
		LibraryId,
		NumberOnDevice,
		TableStart = 10,
		ArtistName,
		AlbumName,
		GenreName,
		ArtistId = 21,
		AlbumId,
		GenreId,
		OldValue = 80,
		NewValue,
		EndOfOnDevice,
		TrackStart = 100,
		TrackTitle,
		TrackLocation,
		TrackArtistId,
		TrackAlbumId,
		TrackGenreId,
		TrackLengthInSecs,
		TrackLengthInMilliSecs,
		Encoding,
		FullPath,
		HasDRM,
		PlayCount,
		Status,
		Rating,
		SizeInBytes,
		TrackCount,
		TrackNumber,
		ArtSizeInBytes,
		ArtFilePath,
		CopyAlbumArt,
		TrackEstimatedSizeInBytes,
		TrackIsOnDevice,
		TrackId,
		OriginalTrackTitle,
		OriginalTrackArtistId,
		OriginalTrackAlbumId,
		OriginalTrackGenreId,
		OriginalTrackDuration,
		OriginalTrackRating,
		OriginalTrackPlaycount,
		NewTrackTitle,
		NewTrackArtistId,
		NewTrackAlbumId,
		NewTrackGenreId,
		NewTrackDuration,
		NewTrackRating,
		NewTrackPlaycount,
		TrackAlbumArtistId,
		AlbumArtistName,
		DiscCount,
		DiscNumber,
		TrackIsPartOfCompilation,
		AlbumArt = 161,
		PlaylistStart = 200,
		PlaylistName,
		PlaylistTrackId,
		PlaylistIsEditable,
		NewPlaylist,
		NewPlaylistName,
		PlaylistToDelete,
		PlaylistAddTrackId,
		PlaylistRemoveTrackId,
		OriginalPlaylistName,
		PlaylistIndex,
		PlaylistIsAllMusic,
		PlaylistChangeApplied,
		TrackToDelete = 220,
		ArtistToDelete,
		GenreToDelete,
		AlbumToDelete,
		AlbumArtistToDelete,
		PlaylistDeleteIndex,
		PlaylistAppend,
		PlaylistPrepend,
		PlaylistModificationData,
		// The names the writer (TLEWriter) uses for the codes above.
		ObjectId = TableStart,
		TrackDurationInSec = TrackLengthInSecs,
		TrackEncoding = Encoding,
		TrackHasDrm = HasDRM,
		TrackStatus = Status,
		TrackSizeInBytes = SizeInBytes,
		TrackArtSizeInBytes = ArtSizeInBytes,
		TrackArtFilePath = ArtFilePath,
		TrackCopyAlbumArt = CopyAlbumArt,
		TrackDiscCount = DiscCount,
		TrackDiscNumber = DiscNumber,
		TrackIsCompilation = TrackIsPartOfCompilation,
		AlbumArtOffset = AlbumArt,
		IncDeletedPlaylistId = PlaylistToDelete,
		IncRemovedPlaylistTracksPlaylistId = PlaylistDeleteIndex,
		IncPlayListEntryIndex = PlaylistIndex,
		IncAppendedPlaylistTracksPlaylistId = PlaylistAppend,
		IncPrependedPlaylistTracksPlaylistId = PlaylistPrepend,
		IncPlaylistFirstIndex = PlaylistModificationData,
		// The names the library snapshot reader (Torrora.Media.Source TLEReadOnlyLibrary) uses for the codes above.
		ExpectedNumberOfTracks = MediaLibrary,
		Source = MediaSource,
		LibraryNumber = LibraryId,
		Number = TableStart,
		Artist = ArtistName,
		Album = AlbumName,
		Genre = GenreName,
		AlbumArtist = AlbumArtistName,
		Track = TrackStart,
		Name = TrackTitle,
		Location = TrackLocation,
		LengthInSecs = TrackLengthInSecs,
		EstimatedSize = SizeInBytes,
		AlbumArtistId = TrackAlbumArtistId,
		TrackPlayCount = PlayCount,
		TrackRating = Rating,
		TrackHasCompilation = TrackIsPartOfCompilation,
		ArtSize = ArtSizeInBytes,
		ArtPath = ArtFilePath,
		Playlist = PlaylistStart,
		PlaylistIsAllMediaList = PlaylistIsAllMusic,
		// Fields that reader knows but no writer in this program writes; their codes are unused ones.
		Category = 230,
		TrackLastPlayedTime,
		TrackStartPlayAtInSecs,
		EndOfBinaryStream
	}

  /// <summary>
  /// options for TLE printing
  /// </summary>
	[Flags]
	public enum TlePrintOptions {
		/// <summary>
		/// Flag values can be combined with bitwise OR. For example, 1 | 4 = 5 prints both track
		/// locations and on-device information. Default is 0 and selects none of them, so a new
		/// option must use an unused power of two.
		/// </summary>
		Default = 0,
		PrintTrackLocations = 1,
		PrintExtendedInfo = 2,
		PrintOnDeviceInfo = 4,
		// The options the library snapshot (Torrora.Media.Source DataSourceSnapshot) asks for: its reader rebuilds the tracks from
		// their locations and extended info.
		Hashes = PrintTrackLocations,
		LastUpdated = PrintExtendedInfo,
		// The library file sent to the phone's media app (the media sync engine, Torrora.Media.Sync); the writer prints nothing more for it.
		PrintMobileApp = 32
	}
}
