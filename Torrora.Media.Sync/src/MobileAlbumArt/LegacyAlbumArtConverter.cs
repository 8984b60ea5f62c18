/*
 * Splits a legacy single-file art store into per-album ".art" files in the cache folder. The
 * legacy file stays open from construction until disposal, so Convert can be called once per
 * device with that device's album-to-offset map. Each entry seeks to its offset and checks the two
 * marker bytes. It then reads the thumbnail and large image that follow them and writes both
 * through AlbumArtCache.WriteArtFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Format.TLE;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.MobileAlbumArt
{
    internal class LegacyAlbumArtConverter : DisposableBase
    {
        private readonly IFilePath _legacyArtFilePath;
        private readonly IFolderPath _artCacheDirectory;
        private readonly Stream _stream;

        public LegacyAlbumArtConverter(IFilePath legacyArtFilePath, IFolderPath artCacheDirectory)
        {
            _legacyArtFilePath = legacyArtFilePath;
            _artCacheDirectory = artCacheDirectory;
            _stream = _legacyArtFilePath.OpenRead();
        }

        public void Convert(IEnumerable<KeyValuePair<IntegerAlbumId, int>> artOffsets)
        {
            // Albums that already have a cache file are skipped, so when several devices list the
            // same album, only the first conversion writes it.
            foreach (var artOffset in artOffsets)
            {
                try
                {
                    var albumId = artOffset.Key;
                    var artFilePath = AlbumDirectoryHelper.GetAlbumFilePath(_artCacheDirectory, albumId);

                    if (artFilePath.Exists)
                    {
                        continue;
                    }

                    var offset = artOffset.Value;
                    // Offsets are absolute positions in the legacy file, so entries can be read in
                    // any order.
                    _stream.Position = offset;

                    var val = _stream.ReadByte();
                    if (val != 0xAA)
                    {
                        // A wrong marker abandons only this album. The catch below logs it, and
                        // the loop moves on to the next offset.
                        throw new FormatException("Invalid AlbumThumbTag");
                    }

                    var thumbImageCount = ReadCompressedInt();
                    var thumbBytes = new byte[thumbImageCount];
                    _stream.Read(thumbBytes, 0, thumbImageCount);

                    val = _stream.ReadByte();
                    if (val != 0xAB)
                    {
                        throw new FormatException("Invalid AlbumArtTag");
                    }

                    var largeImageCount = ReadCompressedInt();
                    var largeBytes = new byte[largeImageCount];
                    _stream.Read(largeBytes, 0, largeImageCount);

                    AlbumArtCache.WriteArtFile(artFilePath, thumbBytes, largeBytes);
                }
                catch (Exception ex)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_ALBUM_ART_CACHE);
                    //coninue trying to convert other art
                }
            }
        }

        private int ReadCompressedInt()
        {
            // Decoding is left to TLEUtilities, which is fed one byte at a time from the current
            // stream position.
            return TLEUtilities.readCompressedInt(() => (byte) _stream.ReadByte());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The stream is closed only on explicit disposal, not from a finalizer.
                _stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
