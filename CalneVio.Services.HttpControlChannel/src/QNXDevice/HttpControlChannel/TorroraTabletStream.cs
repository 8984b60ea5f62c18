/*
 * Declares contracts for moving backup and restore data, by chunk or whole stream, with each call
 * carrying the total size.
 */
using System.IO;

namespace CalneVio.Services.QNXDevice.HttpControlChannel
{
    public delegate bool BackupRestoreStreamOperation(Stream stream, long size);

    public interface ITorroraTabletOutputStm
    {
        bool Write(byte[] chunk, int chunkSize, long streamSize);

        bool Write(Stream s, long fileSize);
    } // ITorroraTabletOutputStm

    public interface ITorroraTabletInputStm
    {
        /// <summary>
        /// Both sizes pass by ref, so the reader may change them.
        /// </summary>
        int Read(byte[] buffer, ref int chunksize, ref long streamSize);

        int Read(Stream s, long fileSize);

    } // ITorroraTabletInputStm
}
