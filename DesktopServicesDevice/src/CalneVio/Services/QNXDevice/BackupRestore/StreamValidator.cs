/*
 * Counts the bytes passing through a sequence of streams and checks each one against its declared
 * size. Write and Read record the size the caller declares for the current stream and add the
 * chunk length to a running count. Close stores that count and, if checking is on, compares it
 * with the declared size. When the check passes, Close moves to the next stream.
 * GetLLastStreamFinalSize reports the count of the most recently accepted stream.
 */
using System.IO;
using System.Runtime.InteropServices;


using CalneVio.Services.Device;
using CalneVio.Services.QNXDevice.HttpControlChannel;

namespace CalneVio.Services.QNXDevice.BackupRestore
{
	public class StreamValidator : ITorroraTabletOutputStm, ITorroraTabletInputStm
	{
		/// <summary>
		/// Both arrays hold one slot per expected stream and are indexed by _currentStream. Once
		/// totalStreams streams have been closed, any further Write, Read or Close indexes past the
		/// end and throws IndexOutOfRangeException.
		/// </summary>
		public StreamValidator (long totalBytes, int totalStreams, bool checkStreamSize)
		{
			_totalBytes = totalBytes;
			_currentBytes = 0;
			_totalStreams = totalStreams;
			_currentStream = 0;
			_checkStreamSize = checkStreamSize;
			_streamSizes = new long[totalStreams];
			_finalStreamSizes = new long[totalStreams];
			for (int i = 0; i < totalStreams; i++)
			{
				_streamSizes[i] = 0;
				_finalStreamSizes[i] = 0;
			}
			LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::StreamValidator::StreamValidator] " +
										 "StreamValidator expecting " + _totalStreams + " streams and " +
										 _totalBytes + " total bytes.");
        }

		#region ITorroraTabletOutputStm Members

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Write(Stream s, long n)
		{
			return false;
		}

		/// <summary>
		/// The declared size is overwritten on every chunk, so the value from the last chunk before
		/// Close is the one checked. Always accepts the chunk.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Write(byte[] chunk, int chunkSize, long streamSize)
		{
			_streamSizes[_currentStream] = streamSize;
			_currentBytes += chunkSize;
			return true;
		}

		#endregion	//	ITorroraTabletOutputStm Members

		#region ITorroraTabletInputStm Members

		public virtual int Read(Stream s, long n)
		{
			return -1;
		}

		/// <summary>
		/// Same bookkeeping as the chunk Write. The chunk size is returned unchanged, so a read is
		/// never refused.
		/// </summary>
		public virtual int Read(byte[] chunk, ref int chunkSize, ref long streamSize)
		{
			_streamSizes[_currentStream] = streamSize;
			_currentBytes += chunkSize;
			return chunkSize;
		}

		#endregion	//	ITorroraTabletInputStm Members

		/// <summary>
		/// The count is stored before the size check, so a failed stream still leaves its count
		/// recorded. On failure the index does not advance and the byte count is kept: declared 500
		/// but counted 480 returns false and stays on the same stream. With checking off, every
		/// call advances.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Close()
		{
			LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::StreamValidator::Close] StreamValidator ending stream " + _currentStream);
			_finalStreamSizes[_currentStream] = _currentBytes;
			if (_checkStreamSize && _streamSizes[_currentStream] != _currentBytes)
			{
				LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::StreamValidator::Close] " +
											  "size of stream " + _currentStream + " not what expected " +
											  _streamSizes[_currentStream] + " Vs " + _currentBytes);
				return false;
			}
            else
            {
                _currentStream += 1;
                _currentBytes = 0;
                return true;
            }
		}

		/// <summary>
		/// Reads the slot before the current index, so it is 0 until the first accepted Close.
		/// After stream 0 closes with 480 bytes, it returns 480.
		/// </summary>
		public long GetLLastStreamFinalSize()
		{
			long lastStreamSize = 0;
			if (_currentStream > 0)
			{
				lastStreamSize = _finalStreamSizes[_currentStream-1];
			}
			return lastStreamSize;
		}

		/// <summary>
		/// Only the byte count is cleared. The stream index and the recorded sizes stay, so the
		/// current stream can be recounted from zero.
		/// </summary>
		public void Reset()
		{
			_currentBytes = 0;
		}

		#region Private members

		private long _totalBytes;
		private long _currentBytes;
		private int _totalStreams;
		private long[] _streamSizes;
		private long[] _finalStreamSizes;
		private int _currentStream;
		private bool _checkStreamSize;

		#endregion
	}
}
