using System;
using System.IO;
using System.Text;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Source
{
	/// <summary>
	/// Class that enables a file to be read and written to alternately, keeping one
	/// internal stream for reading and one for writing.  It opens these from the file path.
	/// Access should be synchronized externally.  This class offers no thread safety. 
    /// Stream must be closed and disposed externally otherwise the PathLock mechanism will hold.
	/// </summary>
	public class FileSession : DisposableBase, IFileSession
	{
		#region Private Members
		private IFilePath _filePath;
		private Stream _readStream;
		private Stream _writeStream;
		private BinaryReader _binaryReader;
		private BinaryWriter _binaryWriter;
        private bool _isDisposed;
        private readonly UTF8Encoding _utf8 = new UTF8Encoding();
		#endregion

        /// <summary>
        /// Standard ctor.  Takes the path of the file to read and write.
        /// </summary>
        /// <param name="filePath">filename</param>
        public FileSession(IFilePath filePath)
        {
            _filePath = filePath;
            _isDisposed = false;
        }

        /// <summary>
        /// Gets the read stream.
        /// </summary>
        /// <returns></returns>
        private Stream GetReadStream()
        {
            // Close write stream, if that's currently open, because we're going to read
            if (_writeStream != null)
            {
                // Closing the stream does not null the field, so a disposed stream object remains.
                // The CanRead and CanWrite checks below are what detect a closed stream and reopen
                // it.
                _writeStream.Close();
                _writeStream.Dispose();
            }

            // If read stream is null or not currently opened for reading, open it for reading.
            if (_readStream == null || !_readStream.CanRead)
            {
                // Each switch back to reading reopens the file, so the read position starts again
                // from the beginning of the file.
                _readStream = _filePath.OpenRead();
            }

            return _readStream;
        }

        /// <summary>
        /// Gets the write stream.
        /// </summary>
        /// <returns></returns>
        private Stream GetWriteStream()
        {
            // Close read stream, if that's currently open, because we're going to write
            if (_readStream != null)
            {
                _readStream.Close();
                _readStream.Dispose();
            }

            // If write stream is null or not currently opened for writing, open it for writing.
            if (_writeStream == null || !_writeStream.CanWrite)
            {
                // Each switch back to writing reopens the file through OpenWrite. Where writing
                // resumes depends on how IFilePath.OpenWrite positions the stream.
                _writeStream = _filePath.OpenWrite();
            }

            return _writeStream;
        }

        /// <summary>
        /// Closes any open binary writer and returns an open binary reader.
        /// </summary>
        /// <returns>An open binary reader.</returns>
        public BinaryReader GetBinaryReader()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("");
            }

            if (_binaryWriter != null)
            {
                // Closing a BinaryWriter also closes its underlying stream, so the file handle is
                // released before the reader opens the file.
                _binaryWriter.Close();
                _binaryWriter = null;
            }

            if (_binaryReader == null)
            {
                _binaryReader = new BinaryReader(GetReadStream(), _utf8);
            }

            return _binaryReader;
        }

        /// <summary>
        /// Closes any open binary reader and returns an open binary writer.
        /// </summary>
        /// <returns>An open binary writer.</returns>
        public BinaryWriter GetBinaryWriter()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("");
            }

            if (_binaryReader != null)
            {
                _binaryReader.Close();
                _binaryReader = null;
            }

            if (_binaryWriter == null)
            {
                _binaryWriter = new BinaryWriter(GetWriteStream(), _utf8);
            }

            return _binaryWriter;
        }

        /// <summary>
        /// Closes any open stream.
        /// </summary>
        public void Close()
        {
            // A binary wrapper owns its stream and closes it, so the raw stream is closed directly
            // only when no wrapper exists.
            if (_binaryReader != null)
            {
                _binaryReader.Close();
                _binaryReader = null;
            }
            else if (_readStream != null)
            {
                _readStream.Close();
                _readStream.Dispose();
            }

            if (_binaryWriter != null)
            {
                _binaryWriter.Close();
                _binaryWriter = null;
            }
            else if (_writeStream != null)
            {
                _writeStream.Close();
                _writeStream.Dispose();
            }
        }

        /// <summary>
        /// Releases managed and unmanaged resources allocated by this instance.
        /// </summary>
        /// <param name="disposing">true to explicitly indicate that this object is being disposed by user code; 
        /// false to indicate that this object is being disposed by the garbage collector.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Protect against double-call to dispose
                if (!_isDisposed)
                {
                    // Close runs only on the first explicit dispose. A finalizer-driven dispose
                    // does not touch the managed streams.
                    Close();
                }

                _isDisposed = true;
            }

            base.Dispose(disposing);
        }
	}
}
