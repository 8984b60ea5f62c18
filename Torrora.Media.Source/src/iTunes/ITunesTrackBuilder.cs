/*
 * Reads an iTunes COM track's album, artist, artwork and kind once and wraps them in an
 * ITunesTrack, which the caller obtains through Build.
 */
using System.Runtime.InteropServices;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media.Music;
using iTunesLib;

namespace Torrora.Media.Source.iTunes
{
	public class ITunesTrackBuilder
	{
		private readonly ITunesTrack _track;

		public ITunesTrackBuilder(IITTrack track)
		{
			IITArtwork artwork;

			try
			{
				// A COMException while reading the artwork is logged, and the track is then built
				// without artwork.
				artwork = track.Artwork[1];
			}
			catch (COMException e)
			{
				LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_ITUNES_COM_ERROR);
				artwork = null;
			}

			_track = new ITunesTrack(track.Album, track.Artist, IsSupported(track), artwork);
		}

		public ITunesTrack Build()
		{
			return _track;
		}

		public IntegerTrackId PersistentId
		{
			set { _track.PersistentId = value; }
		}

		/// <summary>
		/// Only file tracks that carry no video count as supported; every other kind returns false.
		/// </summary>
		private static bool IsSupported(IITTrack track)
		{
			ITTrackKind kind = track.Kind;
			switch (kind)
			{
				case ITTrackKind.ITTrackKindFile:
					IITFileOrCDTrack fileTrack = (IITFileOrCDTrack) track;
					return fileTrack.VideoKind == ITVideoKind.ITVideoKindNone;

				default:
					return false;
			}
		}
	}
}
