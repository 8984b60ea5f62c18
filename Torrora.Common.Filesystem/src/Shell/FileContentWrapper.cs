/*
 * Wraps one clipboard file entry: its descriptor plus a stream of its contents. The constructor
 * picks the stream by content type and records source-path details only for ReadOnlyStreamWrapper
 * content. Dispose releases the stream it chose.
 */
using System;
using System.IO;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Native.FileSystem;

namespace Torrora.Common.Filesystem.Shell
{
	public class FileContentWrapper : DisposableBase
	{
		public FileContentWrapper(FileDescriptor fileDescriptor, object fileContent)
		{
			// A ReadOnlyStreamWrapper hands over its inner stream and source path, while a
			// NetStreamWrapper is itself the stream. Any other content leaves every property at
			// its default.
			var dtsStream = fileContent as ReadOnlyStreamWrapper;
			var netStream = fileContent as NetStreamWrapper;
			if (dtsStream != null)
			{
				SetSourcePaths(fileDescriptor, dtsStream.SourceFilePath);
				Initialize(fileDescriptor, dtsStream.WrappedStream, true);
			}
			else if (netStream != null)
			{
				Initialize(fileDescriptor, netStream, false);
			}
		}

		public bool IsDtsData { get; private set; }

		public FriendlyFileDescriptor FriendlyFileDescriptor { get; private set; }

		public Stream Stream { get; private set; }

		public IFilePath SourceFilePath { get; private set; }

		public IFolderPath CopiedFolderPath { get; private set; }

		public bool IsChildOfCopiedFolder
		{
			get { return CopiedFolderPath != null; }
		}

		public bool IsHidden
		{
			// Tests the Hidden bit alone, so other attribute bits do not change the result.
			get { return (FriendlyFileDescriptor.FileAttributes & (uint)FileAttributes.Hidden) == (uint)FileAttributes.Hidden; }
		}

		private void Initialize(FileDescriptor fileDescriptor, Stream stream, bool isDtsData)
		{
			IsDtsData = isDtsData;
			FriendlyFileDescriptor = new FriendlyFileDescriptor(fileDescriptor);
			Stream = stream;
		}

		private void SetSourcePaths(FileDescriptor fileDescriptor, IFilePath sourceFilePath)
		{
			SourceFilePath = sourceFilePath;
			if (sourceFilePath != null)
			{
				var rootForRelativePath = sourceFilePath.GetRootForRelativePath(fileDescriptor.FileName);
				CopiedFolderPath = GetCopiedFolderPath(rootForRelativePath, sourceFilePath);
			}
		}

		/// <summary>
		/// Climbs from the file's folder to the highest folder below the root. For example, root
		/// C:\a and source C:\a\b\c\f.txt give C:\a\b, while C:\a\f.txt gives null.
		/// </summary>
		private IFolderPath GetCopiedFolderPath(IFolderPath rootForRelativePath, IFilePath sourcePath)
		{
			if (sourcePath.Parent.Equals(rootForRelativePath))
			{
				return null;
			}

			var copiedFolderPath = sourcePath.Parent;
			while (!copiedFolderPath.Parent.Equals(rootForRelativePath))
			{
				copiedFolderPath = copiedFolderPath.Parent;
			}
			return copiedFolderPath;
		}

		/// <summary>
		/// For ReadOnlyStreamWrapper content, this disposes the inner stream rather than the
		/// wrapper.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// if we are managed and we have one of these streams it must be disposed
			if (disposing && Stream != null)
			{
				Stream.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
