using System;

namespace Torrora.Common.Filesystem.StreamBuilders {
	/// <summary>
	///     Event arguments for a event which incrementally reports
	///     a copy's status.
	/// </summary>
	public class CopyEventArgs : EventArgs {
		private string _filePath;

		/// <summary>
		///     The total length of the file.
		/// </summary>
		public long TotalLength { get; set; }

		/// <summary>
		///     The current byte position in the file.
		/// </summary>
		public long CurrentPosition { get; set; }

		/// <summary>
		///     The current type of copy.
		/// </summary>
		public CopyType CopyState { get; set; }

		/// <summary>
		/// Milliseconds the rest of the copy is expected to take (CopyFileProgress).
		/// </summary>
		public long EstimatedRemainingWriteTime { get; set; }

		public static WriteTimes RecentWriteTimes { get; } = new WriteTimes();

		/// <summary>
		///     The file path of the file that is copied.
		/// </summary>
		public string FilePath {
			get {
				// A null path reads as an empty string.
				if (_filePath == null) {
					return string.Empty;
				}
				return _filePath;
			}
			set { _filePath = value; }
		}

		/// <summary>
		///     The copy type.
		/// </summary>
		public enum CopyType {
			BufferWrite,
			SegmentWrite,
			FileWrite,
			// A copy from one place on the device to another (Torrora.Media.Transport CopyCommand).
			OnDeviceCopy,
			// Names the command runner (Torrora.Media.CommandRunner) uses.
			Buffer = BufferWrite,
			Segment = SegmentWrite,
			Position = FileWrite,
			// Names the Documents feature (CalneVio.Documents) uses: a copy within the device, and a stream copied
			// segment by segment into a device file.
			FileToDirectory = OnDeviceCopy,
			FileToDeviceFile = SegmentWrite,
			// Names the media sync engine (Torrora.Media.Sync) uses.
			DataTransfer = BufferWrite, File = FileWrite
		}
	}
}
