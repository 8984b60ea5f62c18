/*
 * Builds and rewrites M3U playlists as UTF-8 bytes wrapped in a StreamBuilder. GetM3UStream writes
 * one device path per track and then any extra lines verbatim, while ReplaceLinesInM3U copies an
 * existing playlist and swaps matching lines. Both end in GenerateStreamFromStringBuilder, which
 * puts the whole text into one buffer segment.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Format.M3U
{
    public static class M3UBuilder
    {
        private const string EXTERNAL_PATH_PREFIX = "///SDCard";
        private const string INTERNAL_PATH_PREFIX = "///store";
        /// <summary>
        /// A placeholder UNC root used only so System.Uri can parse the relative path; its host
        /// part is not kept in the output.
        /// </summary>
        private const string TEMP_PATH_PREFIX = @"\\X\";

        public static StreamBuilder GetM3UStream(
            IEnumerable<IFilePath> trackPaths,
            bool bInternalDrive,
            IEnumerable<string> additionalEntries,
            bool addEncryptionExtension)
        {
            var m3uText = new StringBuilder();

            foreach (var sourcePath in trackPaths)
            {
                var fullPath = addEncryptionExtension
                    ? sourcePath.DeviceEncryptedFilePath()
                    : sourcePath;
               
                m3uText.AppendLine(GetFilePathInM3UFormat(fullPath, bInternalDrive));
            }

            // Extra entries follow all track lines in their given order; both sequences must be
            // non-null for the foreach loops.
            foreach (var additionalEntry in additionalEntries)
            {
                m3uText.AppendLine(additionalEntry);
            }

            return GenerateStreamFromStringBuilder(m3uText);
        }

        public static StreamBuilder GenerateStreamFromStringBuilder(StringBuilder m3u)
        {
            var streamBuilder = new StreamBuilder();

            var asUtf8Stream = ToUTF8ByteArray(m3u.ToString());
            var utf8Array = new BufferSegment(asUtf8Stream, 0, asUtf8Stream.Length);

            streamBuilder.AddSegment(utf8Array);

            return streamBuilder;
        }

        public static string GetFilePathInM3UFormat(IFilePath trackPath, bool bInternalDrive)
        {
            var prefix = bInternalDrive ? INTERNAL_PATH_PREFIX : EXTERNAL_PATH_PREFIX;
            var tempPath = new FolderPath(TEMP_PATH_PREFIX).Combine<IFilePath>(trackPath.PathRelativeToRoot);

            var uri = new System.Uri(tempPath.NativePath, System.UriKind.Absolute);

            string absolutePath = uri.AbsolutePath;
            // Uri leaves & and ; unescaped, so they are percent-encoded here by hand.
            absolutePath = absolutePath.Replace("&", "%26");
            absolutePath = absolutePath.Replace(";", "%3B");
            return string.Format("{0}:{1}{2}", uri.Scheme, prefix, absolutePath);
        }

        private static byte[] ToUTF8ByteArray(string stringToConvert)
        {
            var byteArray = Encoding.UTF8.GetBytes(stringToConvert);
            return (byteArray);
        }

        public static StreamBuilder ReplaceLinesInM3U(IFilePath m3UPath, IDictionary<string, string> linesToReplace)
        {
            var newM3UData = new StringBuilder();
            using (var reader = new StreamReader(m3UPath.OpenRead(), Encoding.UTF8))
            {
                while (!reader.EndOfStream)
                {
                    // Lines are trimmed before matching, so a key only matches the trimmed text,
                    // and each line is written back with AppendLine's newline.
                    var nextLine = reader.ReadLine().Trim();

                    // Lines starting with # are copied unchanged even if they appear among the
                    // keys.
                    if (nextLine.StartsWith("#"))
                    {
                        newM3UData.AppendLine(nextLine);
                    }
                    else if (linesToReplace.Keys.Contains(nextLine))
                    {
                        newM3UData.AppendLine(linesToReplace[nextLine]);
                    }
                    else
                    {
                        newM3UData.AppendLine(nextLine);
                    }
                }
            }

            return GenerateStreamFromStringBuilder(newM3UData);
        }
    }
}
