using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using DataFormats = System.Windows.DataFormats;
using WinDataObject = System.Windows.Forms.DataObject;
using WinDataFormats = System.Windows.Forms.DataFormats;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Native;
using Torrora.Common.Utilities.Native.FileSystem;

namespace Torrora.Common.Filesystem.Shell
{
	public class ClipboardDataObject
	{
		#region Fields
		private readonly IDataObject _dataObject;
 
		private readonly WinDataObject _formsDataObject;
		#endregion

		[DllImport("ole32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
		public static extern int OleGetClipboard(ref IDataObject data);
 
		public ClipboardDataObject(IDataObject dataObject)
		{
			_dataObject = dataObject;
			_formsDataObject = new WinDataObject(_dataObject);
		}
 
		public static ClipboardDataObject GetDataObjectFromClipboard()
		{
			// Retries up to 20 times, 50 ms apart, so a busy clipboard is given about one second
			// before an exception is thrown.
			return new ClipboardDataObject(GetDataObject(20, 50));
		}
 
		public string[] GetFormats()
		{
			return _formsDataObject.GetFormats();
		}
 
		public bool ClipboardContainsFileData()
		{
			string[] formats = GetFormats();
			// FileContents counts as file data on its own, because virtual files carry no FileDrop
			// paths.
			return formats.Contains(DataFormats.FileDrop) || formats.Contains("FileContents");
		}
 
		public object GetData(string format)
		{
			return GetData(format, -1);
		}

		private object GetData(string format, int lindex)
		{
			if (format == "FileContents")
			{
				// For some reason the System.Windows.Forms.DataObject doesn't support the FileContents type.
				// We need to use the then-official IDataObject implementation in order to get that type of
				// data out of their DataObject (System.Runtime.InteropServices.ComTypes.IDataObject).
				// For the GetData method to work we need to pass in a FORMATETC object whose format id we
				// get from System.Windows.Forms.DataFormats for the format string we're looking for.
				try
				{
					var formatetc = new FORMATETC();
					formatetc.tymed = TYMED.TYMED_ISTREAM;
					// An lindex of -1 asks for the whole data rather than one item; a file index
					// asks for the FileContents medium of that file.
					formatetc.lindex = lindex;
					formatetc.cfFormat = (short) WinDataFormats.GetFormat(format).Id;
					formatetc.dwAspect = DVASPECT.DVASPECT_CONTENT;
 
					// Zero is S_OK; any other result falls through to the Forms data object, which
					// does not supply FileContents.
					if (_dataObject.QueryGetData(ref formatetc) == 0)
					{
						STGMEDIUM medium;
						_dataObject.GetData(ref formatetc, out medium);
 
						var resultObj = Marshal.GetObjectForIUnknown(medium.unionmember);
 
						// Return our own stream wrapper so that we can wrap streams that support seeking (e.g. CIDA shell objects)
						// or ones that don't (e.g. Faux shell "network" streams)
						if (resultObj is ReadOnlyStreamWrapper)
						{
							// A ReadOnlyStreamWrapper is handed back as is, so FileContentWrapper
							// can read its source path and wrapped stream.
							return resultObj;
						}
						else if (resultObj is IStream)
						{
							return new NetStreamWrapper(resultObj as IStream);
						}
					}
				}
				catch
				{
				}
			}
			
			// For all other formats (FileDrop, etc.) use the Forms.DataObject object to get the data
			return _formsDataObject.GetData(format);
		}

		/// <summary>
		/// Checks the clipboard for items (FileDrop or FileContents) and returns them as a list of paths and file content wrappers.  Files from a network device format (FileContents) are in the clipboard as streams of data.
		/// </summary>
		public static IList<object> GetFilesFromClipboard(out DropEffect dropEffect)
		{
			dropEffect = DropEffect.None;
			var data = System.Windows.Clipboard.GetDataObject();
 
			if (data == null)
			{
				return null;
			}
 
			var clipboardItems = GetFullPathsFromClipboardData(data);
			// Virtual files are appended after the sorted paths, so the first item is a path
			// whenever any FileDrop path exists.
			GetFileContentsFromClipboard(clipboardItems);
 
			if (clipboardItems.Count == 0)
			{
				return null;
			}
 
			dropEffect = GetDropEffect(data);
			// With no Preferred DropEffect, real paths fall back to Copy, while a list of only
			// virtual files stays None.
			if (dropEffect == DropEffect.None && clipboardItems[0] is IFullPath)
			{
				dropEffect = DropEffect.Copy;
			}
			return clipboardItems;
		}
 
		/// <summary>
		/// Converts the file paths from the clipboard the proper FilePath or FolderPath object.
		/// </summary>
		private static IList<object> GetFullPathsFromClipboardData(System.Windows.IDataObject data)
		{
			var files = (string[]) data.GetData(DataFormats.FileDrop);
			IList<object> clipboardItems = new List<object>();
 
			if (files != null)
			{
				// Sorting by string gives a stable, case-sensitive ordinal order; paths that
				// convert to null are dropped.
				clipboardItems = files
					.OrderBy(path => path)
					.Select(path => new FullPath(path).ToFileOrFolderPath())
					.Where(p => p != null)
					.ToList<object>();
			}
			return clipboardItems;
		}
 
		/// <summary>
		/// This section is only for working with network shares data when copying or pasting a file from a network share.  The data comes in the FileContents format.  In FileContents there are no file paths just streams of data.  This section checks the clipboard to see if it has any files in FileContents format and adds a wrapper for each of them to the clipboardItems list passed in.
		/// </summary>
		public static void GetFileContentsFromClipboard(IList<object> clipboardItems)
		{
			var dataObject = GetDataObjectFromClipboard();

			// GetDataObject throws instead of returning null once its retries run out, so this
			// return is reached only if the call succeeds with a null object.
			if (dataObject == null)
			{
				return;
			}

			GetFileContentsFromDataObject(clipboardItems, dataObject);
		}
 
		public static void GetFileContentsFromDataObject(IList<object> clipboardItems, ClipboardDataObject dataObject)
		{
			// if it counts as a device
			if (IsClipboardDataFromDevice(dataObject))
			{
				uint fileCount;
				// The descriptor stream starts with a 4-byte count followed by fixed-size
				// descriptors, so reads must go in that order.
				var descriptorStream = dataObject.GetData("FileGroupDescriptorW") as MemoryStream;

				using (descriptorStream)
				{
					if (descriptorStream != null)
					{
						// get the number of files
						fileCount = GetFileCount(descriptorStream);

						// do the old thing of reading the stream and adding each object to the clipboard items
						for (var i = 0; i < fileCount; i++)
						{
							// Every wrapper gets the FileContents data for its own index.
							var wrapper = GetFileContentWrapper(dataObject, descriptorStream);
							clipboardItems.Add(wrapper);
						}
					}
				}
			}
		}

		private static uint GetFileCount(MemoryStream descriptorStream)
		{
			uint resultCount;
            // The count is read as a little-endian 32-bit value; a short stream leaves zeros in
            // the unread bytes.
            const int sizeOfFileCount = 4;

            var cluster = new byte[sizeOfFileCount];
            descriptorStream.Read(cluster, 0, sizeOfFileCount);
            resultCount = BitConverter.ToUInt32(cluster, 0);
			
            return resultCount;
		}

		public static bool IsClipboardDataFromDevice(ClipboardDataObject dataObject)
		{
			return dataObject.GetFormats().Contains("FileGroupDescriptorW");
		}

		public static bool IsClipboardDataFromDevice(ClipboardDataObject dataObject, out FileContentWrapper firstFile)
		{
			firstFile = null;
			// Only the first file is read; the rest of the descriptor stream is left unread before
			// disposal.
			var isNetwork = IsClipboardDataFromDevice(dataObject);

			// if it counts as a device
			if (isNetwork)
			{
				uint fileCount;
				var descriptorStream = dataObject.GetData("FileGroupDescriptorW") as MemoryStream;

				using (descriptorStream)
				{
					// get the number of files
					if (descriptorStream != null)
					{
						fileCount = GetFileCount(descriptorStream);

						// if there's at least one file, grab the first one and return it as a result
						if (fileCount > 0)
						{
							firstFile = GetFileContentWrapper(dataObject, descriptorStream);
						}
					}
				}
			}
			return isNetwork;
		}
 
		/// <summary>
		/// Reads the next file descriptor from the descriptor stream and wraps it together with the FileContents data of that file.
		/// </summary>
		private static FileContentWrapper GetFileContentWrapper(ClipboardDataObject dataObject, MemoryStream descriptorStream)
		{
			var fileDescriptor = new FileDescriptor();
			var fileDescriptorSize = Marshal.SizeOf(fileDescriptor);
			var buffer = new byte[fileDescriptorSize];
			var fileIndex = (int)((descriptorStream.Position - 4) / fileDescriptorSize);
			descriptorStream.Read(buffer, 0, fileDescriptorSize);
			// Unmanaged memory is needed so PtrToStructure can apply the native layout; the handle
			// frees it even if the copy throws.
			var ptr = Marshal.AllocHGlobal(fileDescriptorSize);

            using (new SafeUnmanagedHandle(ptr, true))
			{
				Marshal.Copy(buffer, 0, ptr, fileDescriptorSize);
				fileDescriptor = (FileDescriptor)Marshal.PtrToStructure(ptr, typeof(FileDescriptor));
			}

            var fileContents = dataObject.GetData("FileContents", fileIndex);

			return new FileContentWrapper(fileDescriptor, fileContents);
		}

		// LEGEND:
		// 2 = cut
		// 5 = copy
		private static DropEffect GetDropEffect(System.Windows.IDataObject data)
		{
			var preferredDropEffect = -1;
			var dropEffect = DropEffect.None;
 
			using (var dropEffectStream = (MemoryStream)data.GetData("Preferred DropEffect", true))
			{
				if (dropEffectStream != null)
				{
					// Only the low byte of the DWORD is read, which holds both values checked
					// below; an empty stream gives -1 and so None.
					preferredDropEffect = dropEffectStream.ReadByte();
				}
			}
 
	        if (preferredDropEffect == 2)
	        {
		        dropEffect = DropEffect.Cut;
	        }
	        else if (preferredDropEffect == 5)
	        {
		        dropEffect = DropEffect.Copy;
	        }
	        return dropEffect;
		}
 
		// Work around the "Requested Clipboard operation did not succeed" error where it fails the first
		// time. This problem has been reported many different times. An easy way to repro this using the
		// StupidExplorer.exe WPF app is:
		// 1. Hit Browse and select any file and hit the Select button.
		// 2. Click the Copy button.
		// 3. Click the Paste button.
		// Expected: The file is pasted
		// Actual: An exception is shown stating that "Requested Clipboard operation did not succeed."
		//
		// So we work around it by retrying in a loop.
		private static IDataObject GetDataObject(int retryTimes, int retryDelay)
		{
			IDataObject dataObject = null;
			int result;
			var remainingRetries = retryTimes;
			do
			{
				result = OleGetClipboard(ref dataObject);
				if (result != 0)
				{
					if (remainingRetries == 0)
					{
						// A failing HRESULT after the last retry turns into an exception, so the
						// loop never returns null from a failed call.
						Marshal.ThrowExceptionForHR(result);
					}
					// Retries count down from retryTimes, so there are up to retryTimes + 1
					// attempts in all.
					remainingRetries--;
					Thread.Sleep(retryDelay);
				}
			} while (result != 0);
			return dataObject;
		}
	}
}
