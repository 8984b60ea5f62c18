using System;
using System.Drawing.Imaging;
using System.IO;
using Torrora.Media.Device;

namespace Torrora.Media.Format.MP3
{
    /// <summary>
    /// Provides utilites to compare MP3 files.
    /// </summary>
    public class MP3Comparer
    {
        private const long ID3V1_LENGTH = 128L;
        /// <summary>
        /// Fallback width, used at both ends of the file when no tag marker is found.
        /// </summary>
        private const long FILE_LENGTH_THRESHOLD = 10240L;

        /// <remarks>
        /// Maps each byte directly to a character.
        /// </remarks>
        private static string BytesToString(byte[] bytes, int length)
        {
            // Direct retrieval of ASCII characters is possible because Unicode characters are encoded
            // using the first 256 code points of the ASCII character set.
            char[] chars = new char[length];
            for (int idx = 0; idx < length; idx++)
            {
                chars[idx] = (char)bytes[idx];
            }
            return new string(chars);
        }

        /// <summary>
        /// Finds the beginning and end of all ID3v2 metadata present in an MP3 file.
        /// </summary>
        /// <remarks>
        /// Retrives metadata stored at the beginning and end of the file.Performs some validation
        /// to minimize the chance of false metadata detection.
        /// </remarks>
        /// <param name="stream">The MP3 stream to find in.</param>
        /// <param name="tagStart">The byte offset at which the metadata begins.</param>
        /// <param name="tagEnd">The byte offset at which the metadata ends.</param>
        public static void FindID3v2Tags(Stream stream, out long tagStart, out long tagEnd)
        {
            // Find the offset of the start of the audio stream.
            long audioStart, audioEnd;
            bool hasV1Tags;
            // audioStart is greater than zero whenever a leading tag is found, and also in the
            // no-tag fallback (10240). So that case returns 0..10240.
            FindID3HeaderAndFooter(stream, out audioStart, out audioEnd, out hasV1Tags);

            if (audioStart > 0)
            {
                // The metadata is at the beginning of the file.
                tagStart = 0;
                tagEnd = audioStart;
            }
            else
            {
                // The metadata is at the end of the file.
                tagStart = audioEnd;
                if (hasV1Tags)
                {
                    // Stops before the 128-byte v1 block. For a 1000-byte file this gives 1000 -
                    // 128 - 1 = 871.
                    tagEnd = stream.Length - ID3V1_LENGTH - 1;
                }
                else
                {
                    tagEnd = stream.Length - 1;
                }
            }
        }

        /// <summary>
        /// Finds the beginning and end of all ID3 v1/v2 metadata present in an MP3 file.
        /// </summary>
        /// <remarks>
        /// Retrives metadata stored at the beginning and end of the file.Performs some validation
        /// to minimize the chance of false metadata detection.
        /// </remarks>
        /// <param name="stream">The MP3 stream to find in.</param>
        /// <param name="tagStart">The byte offset at which the metadata begins.</param>
        /// <param name="tagEnd">The byte offset at which the metadata ends.</param>
        public static void FindID3Tags(Stream stream, out long tagStart, out long tagEnd)
        {
            // Find the offset of the start of the audio stream.
            long audioStart, audioEnd;
            bool hasV1Tags;
            FindID3HeaderAndFooter(stream, out audioStart, out audioEnd, out hasV1Tags);

            if (audioStart > 0)
            {
                // The metadata are at the beginning of the file.
                tagStart = 0;
                tagEnd = audioStart;
            }
            else
            {
                // The metadata are at the end of the file.
                tagStart = audioEnd;
                // Unlike FindID3v2Tags, this range runs to the last byte, so a trailing v1 tag is
                // included.
                tagEnd = stream.Length - 1;
            }
        }

        /// <remarks>
        /// This method assumes that the input stream and all of its members will not be null.
        /// </remarks>
        private static void FindID3HeaderAndFooter(Stream stream, out long headerEnd, out long footerStart, out bool hasV1Tags)
        {
            footerStart = stream.Length - 1;
            hasV1Tags = false;
            byte[] byteBuffer = new byte[4];

            stream.Read(byteBuffer, 0, 3);
            if (BytesToString(byteBuffer, 3).Equals("ID3"))
            {
                // The tag header starts with 'ID3'. Retrieve it and check for its availability.
                byte[] versionAndFlags = new byte[3];
                stream.Read(versionAndFlags, 0, 3);
                int majorVersion = versionAndFlags[0];
                int flags = versionAndFlags[1] << 8;
                flags |= versionAndFlags[2];
                stream.Read(byteBuffer, 0, 4);
                // The tag size is a syncsafe integer with 7 bits per byte.
                headerEnd = ((byteBuffer[0] & 0x7F) << 21) | ((byteBuffer[1] & 0x7F) << 14) | ((byteBuffer[2] & 0x7F) << 7) | (byteBuffer[3] & 0x7F);

                // Account for the 10-byte tag header, which is always present.
                headerEnd += 10;
            }
            else
            {
                stream.Seek(-ID3V1_LENGTH, SeekOrigin.End);
                stream.Read(byteBuffer, 0, 3);

                if (BytesToString(byteBuffer, 3).Equals("TAG"))
                {
                    // ID3v1 tag exists.
                    stream.Seek(-13, SeekOrigin.Current);
                    stream.Read(byteBuffer, 0, 3);

                    // Make sure the last 13 bytes that we just tested is not part of the title name
                    // of the ID3v1 tag.
                    if (BytesToString(byteBuffer, 3).Equals("3DI"))
                    {
                        SetFooterStart(stream, ref footerStart);
                        hasV1Tags = true; // We found v1 tag right at the end.
                    }
                    else
                    {
                        // Only the v1 tag is there, so the tags start at its first byte.
                        footerStart = stream.Length - ID3V1_LENGTH;
                        hasV1Tags = true;
                    }
                    // headerEnd is 0 whenever a trailing "TAG" is seen, so the callers take the
                    // end-of-file branch.
                    headerEnd = 0;
                }
                else
                {
                    // We need to detect a potential v2 tag that begins at the end of the file.
                    // If it exists, the last 10 bytes of the tag begin with the literal '3DI'.
                    stream.Seek(-10, SeekOrigin.End);
                    stream.Read(byteBuffer, 0, 3);
                    if (BytesToString(byteBuffer, 3).Equals("3DI"))
                    {
                        // We found v2.4 footer.
                        SetFooterStart(stream, ref footerStart);
                        headerEnd = 0;
                    }
                    else
                    {
                        // We did not find the v2 footer. Therefore we assume there are no tags, and
                        // arbitrarily assume the first 10 kilobytes are the file header.
                        headerEnd = FILE_LENGTH_THRESHOLD;
                        // Both ends are set from the fallback width, so for a file with no tags
                        // the callers use the leading range.
                        footerStart = stream.Length - FILE_LENGTH_THRESHOLD;
                    }
                }
            }
        }

        /// <summary>
        /// Expects the stream to sit just past a "3DI" marker. It reads 3 bytes and then a 4-byte
        /// syncsafe length, and subtracts that length, the footer and the header from the position after them.
        /// </summary>
        private static void SetFooterStart(Stream stream, ref long footerStart)
        {
            // The ID3v2FooterSize can be found at the very end of the v2 tag (before the ID3v1 tag
            // if it exists). It is a 4-byte value.

            // At this point we should be just to the right of the "3DI" characters of the v2 footer.
            stream.Seek(0, SeekOrigin.Current);

            // The next three bytes are the flags.
            byte[] bytes = new byte[3];
            stream.Read(bytes, 0, 3);
            int majorVersion = bytes[2];
            int flags = bytes[1] << 8;
            flags |= bytes[0];

            // And the next 4 are the tag length.
            bytes = new byte[4];
            stream.Read(bytes, 0, 4);
            footerStart = stream.Position - 10 - (((bytes[0] & 0x7F) << 21) | ((bytes[1] & 0x7F) << 14) | ((bytes[2] & 0x7F) << 7) | (bytes[3] & 0x7F));

            if ((flags & 0x80) == 0 || majorVersion >= 4)
            {
                // Account for the 10-byte tag header.
                footerStart -= 10;
            }
        }
    }
}
