/*
 * Holds the parsed file-type and movie boxes, along with the corrupt flag and size that the
 * builder sets. It condenses them into a MediaFileInfo: encodings by track kind, a DRM flag taken
 * from codec names, the H.264 profile and any cover image. A null reference during that walk marks
 * the file corrupt and is logged rather than thrown.
 */
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4
{
	public class MPEG4File
	{
		/// <summary>
		/// Codec names are uppercased before comparison, so "drms" and "DRMS" both count as DRM.
		/// </summary>
		private const string DrmAudioCodecName = "DRMS";
		private const string DrmVideoCodecName = "DRMI";

		#region Internal Variables

		private FileTypeBox _fileType;
		private MovieBox _movieBox;
		private long _sizeInBytes;
		private bool _isCorrupt;

		#endregion

		#region PROPERTIES - Public

		public bool IsCorrupt
		{
			get { return _isCorrupt; }
			set { _isCorrupt = value; }
		}

		public long SizeInBytes
		{
			get { return _sizeInBytes; }
			set { _sizeInBytes = value; }
		}

		public MovieBox MovieBox
		{
			get { return _movieBox; }
			set { _movieBox = value; }
		}

		public FileTypeBox FileType
		{
			get { return _fileType; }
			set { _fileType = value; }
		}

		#endregion

		#region METHODS - Pubic

		public virtual MediaFileInfo GetMediaFileInfo()
		{
			var mediaFileInfo = new MediaFileInfo();
			mediaFileInfo.SizeInBytes = _sizeInBytes;
			mediaFileInfo.IsCorrupt = _isCorrupt;

			if (!_isCorrupt)
			{
				mediaFileInfo.HasDRM = false;
				try
				{
					if (_movieBox != null)
					{
						// Encodings are overwritten for each track, so with two audio tracks the
						// later track's encoding is reported. Once HasDRM becomes true, it stays
						// true for the rest of the loop.
						foreach (var trackBox in _movieBox.TrackBoxes)
						{
							if (trackBox.IsAudioTrack())
							{
								mediaFileInfo.AudioEncoding = trackBox.GetAudioEncoding();
								if (string.IsNullOrEmpty(mediaFileInfo.AudioEncoding) == false &&
									mediaFileInfo.AudioEncoding.ToUpperInvariant() == DrmAudioCodecName)
								{
									mediaFileInfo.HasDRM = true;
								}
							}
							else
							{
								// Any track not reported as audio is treated as video here,
								// including when reading the H.264 profile.
								mediaFileInfo.VideoEncoding = trackBox.GetVideoEncoding();
								if (string.IsNullOrEmpty(mediaFileInfo.VideoEncoding) == false &&
									mediaFileInfo.VideoEncoding.ToUpperInvariant() == DrmVideoCodecName)
								{
									mediaFileInfo.HasDRM = true;
								}
								
								mediaFileInfo.H264ProfileType = trackBox.GetH264ProfileType();
							}
						}

						if (_movieBox.UserDataBox != null &&
							_movieBox.UserDataBox.MetaDataBox != null &&
							_movieBox.UserDataBox.MetaDataBox.IlstBox != null &&
							_movieBox.UserDataBox.MetaDataBox.IlstBox.CovrBox != null &&
							_movieBox.UserDataBox.MetaDataBox.IlstBox.CovrBox.DataBox != null)
						{
							mediaFileInfo.EmbeddedImage = _movieBox.UserDataBox.MetaDataBox.IlstBox.CovrBox.DataBox.ArtFile;
						}
					}
				}
				catch (System.NullReferenceException nullRefEx)
				{
					// Setting _isCorrupt also makes later calls skip the track walk and return
					// only the size and the corrupt flag.
					_isCorrupt = true;
					mediaFileInfo.IsCorrupt = true;
					LogManager.FENRETOLogger.WriteExceptionToLog(nullRefEx, LogConstants.LOG_ID_FILE_CORRUPT);
				}
			}

			return mediaFileInfo;
		}

		#endregion
	}
}
