/*
 * Reads a header whose first four bytes give its length, followed by two four-character tags
 * separated by 16 skipped bytes.
 */
#pragma warning disable 1591

using System.IO;
using Torrora.Common.Utilities;

namespace Torrora.Media.Format.ITC
{
    public struct ITCFILE_HEADER
    {
        public uint headerLength;
        public string itch;
        public string artw;

        public void Read(Stream strm)
        {
            var start = strm.Position;
            var reader = new BinaryReader(strm);

            headerLength = BinaryHelpers.GetUInt32(reader.ReadBytes(4));
            itch = new string(reader.ReadChars(4));
            strm.Position += 16;
            artw = new string(reader.ReadChars(4));

            // Moving to start + headerLength places the stream after the whole header, whatever
            // fields lie beyond the ones read.
            strm.Position = start + headerLength;
        }
    }
}
