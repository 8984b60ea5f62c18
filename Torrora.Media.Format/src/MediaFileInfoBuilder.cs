/*
 * Chooses a parser from the file extension and returns its MediaFileInfo. MPEG-4 family files are
 * parsed box by box and ASF files through a buffered stream, while mp3 and m4p results are built
 * without parsing content.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.Format.ASF;
using Torrora.Media.Format.MPEG4;

namespace Torrora.Media.Format
{
    public class MediaFileInfoBuilder : IMediaFileInfoBuilder
    {
        /// <summary>
        /// A 12 MiB read buffer handed to the StreamBuilder for ASF files.
        /// </summary>
        private const int AsfReadBufferSize = 12 * 1024 * 1024;

        public MediaFileInfo Build(IFilePath pathToFile, bool retrieveEmbeddedImage)
        {
            string fileExtension = pathToFile.FileExtension;

            long fileSizeInBytes;

            // Matches are exact and case-sensitive against lowercase names with no leading dot.
            // Anything unmatched gets the default MediaFileInfo, with encodings "none".
            switch (fileExtension)
            {
                case "mp3":
                    // The boolean result is ignored, so the size is whatever the out parameter
                    // holds after the call.
                    pathToFile.TryGetFileSizeInBytes(FileInfoRefreshPolicy.WaitForFullFileInfo, out fileSizeInBytes);

                    return new MediaFileInfo("mp3", "", false, fileSizeInBytes, false);
                case "m4a":
                case "3gp":
                case "mp4":
                case "mov":
                case "m4v":
                    return this.GetInfoFromMPEG4(pathToFile, retrieveEmbeddedImage);
                case "m4p":
                    // m4p files are reported as DRM-protected with zero size, without opening the
                    // file.
                    return new MediaFileInfo("none", "none", true, 0, false);
                case "wma":
                case "wmv":
                    return this.GetInfoFromASF(pathToFile);
                default:
                    return new MediaFileInfo();
            }
        }

        #region Building Functions 

        private MediaFileInfo GetInfoFromASF(IFilePath pathToFile)
        {
            StreamBuilder builder = new StreamBuilder();
            LittleEndianStreamReader littleEndianStreamReader = new LittleEndianStreamReader();

            builder.AppendFile(pathToFile, AsfReadBufferSize);

            ASFFile asfFile;

            // The stream is disposed before GetMediaFileInfo runs on the parsed ASFFile.
            using (var stream = builder.ToStream())
            {
                ASFBuilder asfBuilder = new ASFBuilder(littleEndianStreamReader);
                asfFile = asfBuilder.Build(stream, false);
            }

            return asfFile.GetMediaFileInfo();
        }

        private MediaFileInfo GetInfoFromMPEG4(IFilePath pathToFile, bool retrieveEmbeddedImage)
        {
            BigEndianStreamReader bigEndianStreamReader = new BigEndianStreamReader();
            MPEG4Builder builder = new MPEG4Builder(bigEndianStreamReader);

            MediaFileInfo mediaFileInfo;
            using (var stream = pathToFile.OpenRead())
            {
                // retrieveEmbeddedImage reaches only this MPEG-4 path; the ASF and mp3 results
                // ignore it.
                MPEG4File mPEG4File = builder.Build(stream, new MPEG4.BoxReaders.MovieBoxReaderBuilder(), retrieveEmbeddedImage);
                mediaFileInfo = mPEG4File.GetMediaFileInfo();
            }

            return mediaFileInfo;
        }

        #endregion
    }
}
