/*
 * Registers a per-track modifier and a copier with the LibraryModifier base so that ASF and MPEG-4
 * music tracks get format details recorded in their library. The modifier dispatches on the file
 * extension. It opens the file, parses it with the ASF or MPEG-4 builder, and writes either the
 * DRM flag or the audio encoding back through the library by track id. Corrupt files are logged
 * instead, and IOExceptions are swallowed. The copier transfers the same two values from a source
 * track to a destination track without reading any file.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media.Format;
using Torrora.Media.Format.ASF;
using Torrora.Media.Format.MPEG4;
using Torrora.Media.Format.MPEG4.BoxReaders;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class MusicLibraryModifier : LibraryModifier
    {
        /// <summary>
        /// Byte-order readers for the default builders: ASF is parsed little-endian, MPEG-4
        /// big-endian.
        /// </summary>
        private readonly BigEndianStreamReader _streamReaderBE = new BigEndianStreamReader();
        private readonly LittleEndianStreamReader _streamReaderLE = new LittleEndianStreamReader();

        private readonly MovieBoxReaderBuilder _movieBoxReaderBuilder = new MovieBoxReaderBuilder();

        private MPEG4Builder _mpeg4Builder;

        private ASFBuilder _asfBuilder;

        public MusicLibraryModifier() : this(null, null)
        {
        }

        /// <summary>
        /// Null builders are replaced by defaults built on this instance's readers, so the
        /// parameterless constructor always ends up with both builders.
        /// </summary>
        public MusicLibraryModifier(ASFBuilder asfBuilder, MPEG4Builder mpeg4Builder)
        {
            _asfBuilder = asfBuilder ?? new ASFBuilder(_streamReaderLE);
            _mpeg4Builder = mpeg4Builder ?? new MPEG4Builder(_streamReaderBE);

            // Adds the two callbacks to the base class's modifier and copier lists.
            _modifiers.Add(MediaFormattingOnTrackModifier);
            _copiers.Add(MediaFormattingOnTrackCopier);
        }

        private bool MediaFormattingOnTrackModifier(IMediaItem track, IMediaItemProvider library)
        {
            bool didModify = false;

            // Exact string match on the extension. Any other extension leaves the track untouched
            // and returns false.
            switch (track.Location.FileExtension)
            {
                case "wma":
                case "asf":
                    RecordDrmStatusForAsf((IMusicTrack)track, (IMusicLibrary)library);
                    // True is returned for these extensions even when the file is missing, corrupt
                    // or unreadable and nothing was updated.
                    didModify = true;
                    break;
                case "mp4":
                case "m4a":
                    RecordEncodingForM4A((IMusicTrack)track, (IMusicLibrary)library);
                    didModify = true;
                    break;
            }

            return didModify;
        }

        private void RecordDrmStatusForAsf(IMusicTrack track, IMusicLibrary library)
        {
            try
            {
                // A missing file is skipped silently. The stream is closed by the using block even
                // when parsing throws.
                if (track.FilePath.Exists)
                {
                    using (Stream trackStream = track.FilePath.OpenRead())
                    {
                        ASFFile asfFormat = _asfBuilder.Build(trackStream, false);
                        MediaFileInfo trackFormatInfo = asfFormat.GetMediaFileInfo();

                        // Only a file the parser does not mark corrupt updates the library. A
                        // corrupt file is logged by title and leaves the stored DRM status as it
                        // was.
                        if (!trackFormatInfo.IsCorrupt)
                        {
                            bool hasDrm = trackFormatInfo.HasDRM;

                            library.UpdateTrackDRMStatus(track.Id, hasDrm);
                        }
                        else
                        {
                            LogManager.FENRETOLogger.WriteToLog(
                                LogConstants.LOG_ID_FILE_CORRUPT,
                                track.Title,
                                " is marked as corrupt.");
                        }
                    }
                }
            }
            catch (IOException)
            {
                // ReSharper disable EmptyGeneralCatchClause
            }
        }

        private void RecordEncodingForM4A(IMusicTrack track, IMusicLibrary library)
        {
            try
            {
                if (track.FilePath.Exists)
                {
                    using (Stream trackStream = track.FilePath.OpenRead())
                    {
                        // The MPEG-4 parse needs the shared movie box reader builder in addition
                        // to the stream.
                        MPEG4File mpeg4Format = _mpeg4Builder.Build(trackStream, _movieBoxReaderBuilder, false);
                        MediaFileInfo trackFormatInfo = mpeg4Format.GetMediaFileInfo();

                        if (!trackFormatInfo.IsCorrupt)
                        {
                            // Stores the encoding reported by the parsed file under the track's
                            // id; a corrupt file leaves the stored encoding as it was.
                            library.UpdateTrackEncoding(track.Id, trackFormatInfo.AudioEncoding);
                        }
                        else
                        {
                            LogManager.FENRETOLogger.WriteToLog(
                                LogConstants.LOG_ID_FILE_CORRUPT,
                                track.Title,
                                " is marked as corrupt.");
                        }
                    }
                }
            }
            catch (IOException)
            {
                // ReSharper disable EmptyGeneralCatchClause
            }
        }

        private void MediaFormattingOnTrackCopier(
            IMediaItem sourceMediaItem,
            IMediaItem destinationMediaItem,
            IMediaItemProvider itemProvider)
        {
            // Soft casts: if the provider or either item is not a music type, the copier does
            // nothing.
            IMusicLibrary musicLibrary = itemProvider as IMusicLibrary;
            IMusicTrack sourceMusicTrack = sourceMediaItem as IMusicTrack;
            IMusicTrack destinationMusicTrack = destinationMediaItem as IMusicTrack;

            if (musicLibrary != null && sourceMusicTrack != null && destinationMusicTrack != null)
            {
                // Copies the already-known DRM flag and encoding from the source onto the
                // destination's id, avoiding a second parse of the file.
                musicLibrary.UpdateTrackDRMStatus(destinationMusicTrack.Id, sourceMusicTrack.HasDRM);
                musicLibrary.UpdateTrackEncoding(destinationMusicTrack.Id, sourceMusicTrack.Encoding);
            }
        }
    }
}
