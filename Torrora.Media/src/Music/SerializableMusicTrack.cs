/*
 * Flat, settable form of a music track made of plain strings, numbers and dates, which
 * SerializationHelper converts to MusicTrack and from IMusicTrack.
 */
using System;

namespace Torrora.Media.Music
{
    public class SerializableMusicTrack
    {
        public string Title { get; set; }
        public TrackType TrackType { get; set; }
        public string Album { get; set; }
        public string Artist { get; set; }
        public string Genre { get; set; }
        public bool IsPartOfCompilation { get; set; }
        public string AlbumArtist { get; set; }
        /// <summary>
        /// Whole seconds only; ToMusicTrack derives milliseconds from this value, so any sub-second
        /// part of the length is not kept.
        /// </summary>
        public int LengthInSecs { get; set; }
        public int TrackNumber { get; set; }
        public int TrackCount { get; set; }
        public int DiscNumber { get; set; }
        public int DiscCount { get; set; }
        public int PlayCount { get; set; }
        public int Rating { get; set; }
        public long Id { get; set; }
        public long LocalId { get; set; }
        public long? EstimatedSizeInBytes { get; set; }
        public bool CopyAlbumArt { get; set; }
        public long ArtSizeInBytes { get; set; }
        public long SizeIncludingArt { get; set; }
        /// <summary>
        /// Null when the track generates its album art path or has no art file; ToMusicTrack then
        /// leaves the art path null.
        /// </summary>
        public string ArtFilePath { get; set; }
        public bool? HasDRM { get; set; }
        public string Encoding { get; set; }
        /// <summary>
        /// Original form of the track's file path, handed to MusicTrack.SetLocation when the track
        /// is rebuilt.
        /// </summary>
        public string Location { get; set; }
        public string Name { get; set; }
        public bool GenerateAlbumArtPath { get; set; }
        public DateTime LastModified { get; set; }
        public DateTime DateAdded { get; set; }
    }
}
