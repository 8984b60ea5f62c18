/*
 * Tracks byte counts for a device image transfer and reports each step to an event handler. The
 * Write and Read chunk callbacks add each chunk's size to an overall counter and a per-category
 * counter, then pass this object to IDeviceBackupRestoreEventHandler.DeviceImageProgress. The
 * handler's boolean answer decides whether the transfer continues. SetCategoryTotalBytes starts a
 * new category and SetCategoryDone marks it complete, so calls go: set total, feed chunks, mark
 * done.
 */
using System.IO;
using System.Runtime.InteropServices;

using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.QNXDevice.HttpControlChannel;

namespace CalneVio.Services.QNXDevice.BackupRestore
{
	public partial class DeviceImageBackupProgress : IDeviceImageBackupProgressInformation, ITorroraTabletOutputStm, ITorroraTabletInputStm
	{
		/// <summary>
		/// All counters except the overall total start at zero, and the text fields start empty
		/// rather than null, so their getters return strings before any setter runs.
		/// </summary>
		public DeviceImageBackupProgress(ulong totalBytes, IDeviceBackupRestoreEventHandler eventHandler)
		{
			_totalBytes = totalBytes;
			_currentBytes = 0;
			_totalCategoryBytes = 0;
			_currentCategoryBytes = 0;
			_eventHandler = eventHandler;
			_description = string.Empty;
			_descriptionSubTask = string.Empty;
			_displayName = string.Empty;
		}

		/// <summary>
		/// Clears the category byte counter along with setting the new total, so chunks from the
		/// previous category are not counted against this one.
		/// </summary>
		public void SetCategoryTotalBytes(long totalCategoryBytes)
		{
			_totalCategoryBytes = (ulong)totalCategoryBytes;
			_currentCategoryBytes = 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool SetCategoryDone()
		{
			// Forcing both values to 1 makes the category read as one of one, complete even when
			// its real total was 0. The result is the handler's continue answer.
			_totalCategoryBytes = 1;
			_currentCategoryBytes = 1;
			return _eventHandler.DeviceImageProgress(this);
		}

		#region IDeviceImageBackupProgressInformation Members

		public virtual string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
			}
		}

		public virtual bool IsIncrementalProgressAvailable
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return true;
			}
		}

		public virtual string DescriptionSubTask
		{
			get
			{
				return _descriptionSubTask;
			}
            set
            {
                _descriptionSubTask = value;
            }
		}

		public virtual bool IsIncrementalProgressSubTaskAvailable
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Progress is carried by the image byte counts instead, so this fraction and the database
		/// members below return fixed empty values.
		/// </summary>
		public virtual float TotalProgress
		{
			get
			{
				return 0.0f;
			}
		}

		public virtual string DatabaseName
		{
			get
			{
				return null;
			}
		}

		public virtual float DatabaseProgress
		{
			get
			{
				return 0.0f;
			}
		}

		public virtual uint TotalDatabaseRecords
		{
			get
			{
				return 0;
			}
		}

		public virtual uint CurrentDatabaseRecord
		{
			get
			{
				return 0;
			}
		}

		public virtual string DisplayName
		{
			get
			{
				return _displayName;
			}
            set
            {
                _displayName = value;
            }
		}

		/// <summary>
		/// Set once in the constructor. CurrentImageBytes grows with every chunk passed to Write or
		/// Read.
		/// </summary>
		public virtual ulong TotalImageBytes
		{
			get
			{
				return _totalBytes;
			}
		}

		public virtual ulong CurrentImageBytes
		{
			get
			{
				return _currentBytes;
			}
		}

        #region ITorroraTabletOutputStm Members

        /// <summary>
        /// Refuses stream-based writes without consuming anything. Only the chunk overload is
        /// counted.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Write(Stream s, long n)
		{
			return false;
		}

        /// <summary>
        /// Counts are added before the handler is called so it sees the chunk included: with a
        /// total of 1000, two 400-byte chunks give CurrentImageBytes 800. The chunk data and
        /// streamSize are ignored.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Write(byte[] chunk, int chunkSize, long streamSize)
		{
			_currentBytes += (ulong)chunkSize;
			_currentCategoryBytes += (ulong)chunkSize;
            return _eventHandler.DeviceImageProgress(this);
		}

        #endregion	//	ITorroraTabletOutputStm Members

        #region ITorroraTabletInputStm Members

        public virtual int Read(Stream s, long n)
		{
			return -1;
		}

		/// <summary>
		/// The buffer is never touched. The chunk size is counted even when the handler declines.
		/// Then -2 is returned as a cancel signal instead of the size.
		/// </summary>
		public virtual int Read(byte[] buffer, ref int chunksize, ref long totalSize)
		{
			_currentBytes += (ulong)chunksize;
			_currentCategoryBytes += (ulong)chunksize;
            if (!_eventHandler.DeviceImageProgress(this))
            {
                return -2;
            }
            return chunksize;
		}

		#endregion	//	ITorroraTabletInputStm Members

		#endregion	//	IDeviceImageBackupProgressInformation Members

		#region Private Members

		/// <summary>
		/// The category pair is only written in the code shown here.
		/// </summary>
		private ulong _totalBytes;
		private ulong _currentBytes;
		private ulong _totalCategoryBytes;
		private ulong _currentCategoryBytes;
		private IDeviceBackupRestoreEventHandler _eventHandler;
        private string _description;
        private string _descriptionSubTask;
        private string _displayName;

		#endregion

	}
}
