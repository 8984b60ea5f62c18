using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using iTunesLib;
using CalneVio.Services.Tasks;
using Torrora.Media.Music;

namespace Torrora.Media.Source.iTunes
{
	/// <summary>
	/// Holds the details of an iTunes track together with its artwork. Instances are built
	/// through the ITunesTrackBuilder class; disposing releases the underlying artwork COM object.
	/// </summary>
	public class ITunesTrack : DisposableBase
	{
		private readonly string _album;
		private readonly string _artist;
		/// <summary>
		/// May be null when the track had no readable artwork; check ArtworkIsNull before saving.
		/// </summary>
		private readonly IITArtwork _artwork;
		private readonly bool _isSupported;
		private IntegerTrackId _persistentId;

		public ITunesTrack(string album, string artist, bool isSupported, IITArtwork artwork)
		{
			_album = album;
			_artist = artist;
			_isSupported = isSupported;
			_artwork = artwork;
		}

		public string Album
		{
			get { return _album; }
		}

		public string Artist
		{
			get { return _artist; }
		}

		public bool IsSupported
		{
			get { return _isSupported; }
		}

		public IntegerTrackId PersistentId
		{
			get { return _persistentId; }
			set { _persistentId = value; }
		}

		public bool ArtworkIsNull
		{
			get { return _artwork == null; }
		}

		/// <summary>
		/// Saves the artwork to the given file.
		/// </summary>
		/// <param name="path">The path of the file to save the artwork to.</param>
		/// <returns>
		/// If this is save was successful, then true. If the user lacked the appropriate privileges to
		/// write to the given location, then false.
		/// </returns>
		public bool TrySaveArtworkToFile(string path)
		{
			// Only UnauthorizedAccessException maps to false; a null artwork or COM failures still
			// throw.
			try
			{
				_artwork.SaveArtworkToFile(path);
				return true;
			}
			catch (System.UnauthorizedAccessException)
			{
				return false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_artwork != null)
				{
					// The COM wrapper releases the artwork reference only on explicit disposal,
					// not from a finalizer.
					DisposableCom.Typed<IITArtwork> wrapper = DisposableCom.From(_artwork);
					wrapper.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}
