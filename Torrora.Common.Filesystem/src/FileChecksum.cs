using System;
using System.IO;
using System.Security.Cryptography;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Fingerprints a file from its first and last kilobyte only, so two files that differ only in
    /// the middle get the same checksum.
    /// </summary>
    public class FileChecksum : IFileChecksum
    {
        /// <summary>
        /// One MD5 instance is shared by every caller and is not safe for concurrent use, so every
        /// hash goes through the lock below.
        /// </summary>
        private static readonly MD5CryptoServiceProvider __md5 = new MD5CryptoServiceProvider();
        private static readonly object __cryptoLock = new object();

        /// <summary>
        /// Computes a checksum for the given file using a header and a footer.
        /// </summary>
        /// <param name="filePath">The file path to evaluate.</param>
        /// <returns>The string representation of the checksum.</returns>
        public string GetChecksum(IFilePath filePath)
        {
            return GetChecksum(filePath, FileInfoRefreshPolicy.ReloadAlways);
        }

        /// <summary>
        /// Computes a checksum for the given file using a header and a footer.
        /// </summary>
        /// <param name="filePath">The file path to evaluate.</param>
        /// <param name="fileInfoRefreshPolicy">
        /// Specifies how to get the length of the file, either from
        /// the cache or reloaded from the filesystem.
        /// </param>
        /// <returns>The string representation of the checksum.</returns>
        public string GetChecksum(IFilePath filePath, FileInfoRefreshPolicy fileInfoRefreshPolicy)
        {
            using (Stream headerAndFooterStream = GetFileHeaderAndFooterStream(filePath, 1024, 1024, fileInfoRefreshPolicy))
            {
                return GetChecksum(headerAndFooterStream);
            }
        }

        /// <summary>
        /// Computes a checksum for the given stream.
        /// </summary>
        /// <param name="stream">The stream to evaluate.</param>
        /// <returns>The string representation of the checksum.</returns>
        public string GetChecksum(Stream stream)
        {
            string hash;
            lock(__cryptoLock)
            {
                // Reads the stream to its end; the caller owns the stream and disposes it.
                byte[] hashBytes = __md5.ComputeHash(stream);
                // Yields 32 uppercase hex characters, because the dashes of BitConverter's format
                // are removed.
                hash = BitConverter.ToString(hashBytes).Replace("-", string.Empty);
            }
            
            return hash;
        }

        private static Stream GetFileHeaderAndFooterStream(IFilePath filePath, int headerLength, int footerLength, FileInfoRefreshPolicy fileInfoRefreshPolicy)
        {
            Validate.ParamGreaterThanZero(headerLength, "headerLength");
            Validate.ParamGreaterThanZero(footerLength, "footerLength");

            long fileLength;
            // The success flag is ignored, so this relies on the validation below to reject the
            // length it leaves.
            filePath.TryGetFileSizeInBytes(fileInfoRefreshPolicy, out fileLength);
            Validate.ParamNonNegative(fileLength, "fileLength");

            // If the header is longer than the file just use the whole file.
            if (headerLength > fileLength)
            {
                // For a 300-byte file the header shrinks to 300 bytes; checked guards the cast,
                // although this branch only runs when the length is below headerLength.
                headerLength = checked((int)fileLength);
            }

            // This is the number of bytes after the header. A 1500-byte file leaves 476 bytes for
            // the footer, so the two segments never overlap.
            long footerStartOffset = fileLength - headerLength;

            // If the footer will go back further than the end of the header just use the remaining file.
            if (footerLength > footerStartOffset)
            {
                footerLength = checked((int)footerStartOffset);
            }

            StreamBuilder streamBuilder = new StreamBuilder();
            FileSegment headerFileSegment = new FileSegment(filePath, 0, headerLength);
            streamBuilder.AddSegment(headerFileSegment);

            // The footer always ends at the end of the file. For a file no longer than the header
            // its length is 0, so only the header is hashed.
            long footerOffset = fileLength - footerLength;
            FileSegment footerFileSegment = new FileSegment(filePath, footerOffset, footerLength);
            streamBuilder.AddSegment(footerFileSegment);

            return streamBuilder.ToStream();
        }
    }
}
