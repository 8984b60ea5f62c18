/*
 * Reserves disk space for an expected download by creating a placeholder file of the full size,
 * then shrinking it by each received chunk's length. This keeps space held for the part still to
 * come. Call the constructor once, then Write for every chunk, then Eof to close and delete the
 * placeholder. Chunk contents are never stored.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using CalneVio.Services.Device;
using CalneVio.Services.QNXDevice.HttpControlChannel;

namespace CalneVio.Services.QNXDevice.BackupRestore
{
	public class FileAllocator : ITorroraTabletOutputStm
	{
		/// <summary>
		/// FileMode.Create replaces any existing file at the path. SetLength then sizes it to
		/// totalBytes at once. Exceptions from opening or sizing the file are not caught, so they
		/// reach the caller.
		/// </summary>
		public FileAllocator(long totalBytes, string filePath)
		{
			_totalBytes = totalBytes;
			_dummyAllocFilePath = filePath;
			_currentSize = totalBytes;
			_dummyAllocFile = new FileStream(_dummyAllocFilePath, FileMode.Create, FileAccess.Write);
			_dummyAllocFile.SetLength(totalBytes);
		}

		#region ITorroraTabletOutputStm Members

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Write(Stream s, long n)
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Write(byte[] chunk, int chunkSize, long streamSize)
		{
			bool ret = true;
			if (_currentSize >= chunkSize)
			{ 
				_currentSize -= chunkSize;
			}
			else
			{
				_currentSize = 0;
			}
			try
			{
				_dummyAllocFile.SetLength(_currentSize);
			}
			catch (Exception se)
			{
				LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::FileAllocator::Write] FileAllocator::Write - an error occured while trying to set the size of the dummy backup file - Exception: {0}",
												se.Message);
				ret = false;
			}
				
			return ret;
		}

		#endregion	//	ITorroraTabletOutputStm Members

		/// <summary>
		/// The stream is closed before deleting, since an open handle can prevent File.Delete. The
		/// close is not guarded, and the result is false only when the delete throws.
		/// </summary>
		[return:MarshalAs(UnmanagedType.U1)]
		public bool Eof()
		{
			bool ret = true;
			_dummyAllocFile.Close();
			//BEGIN Delete dummy backup file
			try
			{
				File.Delete(_dummyAllocFilePath);
			}
			catch (Exception de)
			{
				LogService.Logger.ErrorFormat ("[Torrora::Desktop::Services::QNXDevice::BackupRestore::FileAllocator::Eof] Impossible to delete dummy backup file {0} - Exception: {1}",
                                               _dummyAllocFilePath, de.Message);
                ret = false;
			}
			//END Delete dummy backup file
			return ret;
		}

		#region Private Members

		private long _totalBytes;
		private long _currentSize;
		private string _dummyAllocFilePath;
		private FileStream _dummyAllocFile;

		#endregion
	}
}
