/*
 * Walks top-level atoms from the current stream position to find the moov atom, and reports the
 * range from 0 to the end of that atom.
 */
using System.IO;
using Torrora.Common.Utilities;

namespace Torrora.Media.Format.M4A
{
    public class MP4Comparer
    {
        private static readonly byte[] MoovAtom = new byte[] { 0x6D, 0x6F, 0x6F, 0x76 };


        public static void FindTags(Stream stream, out long tagStart, out long tagEnd)
        {
            tagStart = 0;

            byte[] atomHeader = new byte[8];
            var fileLength = (int) stream.Length;

            // find moov
            while (stream.Position < fileLength - 8)
            {
                stream.Read(atomHeader, 0, 8);
                var atomLength = TypeConverter.GetInt(atomHeader, 0, 4);

                if (CompareUtils.ByteArraysAreEqual(atomHeader, 4, MoovAtom, 0, 4))
                {
                    // Position is just past the 8-byte header, so an atom of length 100 at offset
                    // 0 gives 8 + 100 - 8 = 100.
                    tagEnd = stream.Position + atomLength - 8;
                    return;
                }

                // Skips the atom body, since the header's length includes its own 8 bytes.
                stream.Seek(atomLength - 8, System.IO.SeekOrigin.Current);
            }

            tagEnd = fileLength - 1;
        }
    }
}
