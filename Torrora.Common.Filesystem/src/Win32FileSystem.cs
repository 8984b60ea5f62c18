/*
 * Wraps Win32 file APIs behind the file-system interfaces. Each public call first maps its path
 * through the injected path converter, then NormalizeLongPath turns it into a full path with the
 * long-path prefix, or a UNC form, before the native call. Native failures become .NET exceptions
 * through GetExceptionFromWin32Error, which reads the system message text for the error code.
 * Attribute and size lookups share a lock-guarded cache of CachedFileInformation keyed by
 * converted path, and the refresh policy argument decides whether a cached entry may answer. UNC
 * paths take a separate route through the UNC repository, pinging host-only paths and running
 * share lookups through NetworkMethods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Torrora.Common.CodeContracts;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Native.FileSystem;
using FileAttributes = System.IO.FileAttributes;
namespace Torrora.Common.Filesystem
{
	public class Win32FileSystem
		: FileSystem
		, IFileSystem
		, IWatchableFileSystem
	{
		public const string        LongPathPrefix                   = @"\\?\";
		public const string        UncPrefix                        = @"\\";
		public const string        DirectorySeperator               = @"\";
		public const char          VolumeRootPrefix                 = '\\';
		public const char          DriveLetterSeparator             = ':';
		public const char          ExtensionSeparator               = '.';
		public const string        MatchAllFilesPattern             = @"*.*";
		public const int           MaxLongPath                      = 1024;
		/// <summary>
		/// Both move operations compare path lengths against this value; TryMoveFile and
		/// MoveDirectory spell out the rule.
		/// </summary>
		public const int           NativePathLimit                  = 256;
		/// <summary>
		/// NormalizeLongPath rejects any resolved full path longer than this with
		/// ErrorFilenameExcedRange.
		/// </summary>
		public const int           MaxLongPathLimit                 = 32000; // Totally arbitrary number (maybe), which should be larger than max path length on NTFS (32,767 characters).
		/// <summary>
		/// Backs MaxPathLimit, which HasWriteAccess checks before reading a folder's access rules.
		/// </summary>
		public const int           Win32FileSystemMaxPathLength     = 260;
		/// <summary>
		/// Guards every read and write of the cache dictionary below, since the dictionary itself
		/// is not thread-safe.
		/// </summary>
		private readonly object    _cachedPathInformationLock       = new object();
		/// <summary>
		/// Keyed by the converted path, not the normalized one, so lookups must use the same
		/// converted string that was stored. Each update replaces the whole entry.
		/// </summary>
		private readonly Dictionary<string, CachedFileInformation> _cachedPathInformation = new Dictionary<string, CachedFileInformation>();
		/// <summary>
		/// Decides whether a path is a UNC path; GetPathType and TryGetFileSizeInBytes consult it.
		/// </summary>
		private readonly UncPathRepository _uncPathRepository       = new UncPathRepository();


		/// <summary>
		/// Uses the Win32 path operations and the default converter; the internal constructor lets
		/// other code inject both.
		/// </summary>
		public Win32FileSystem()
			: base( new Win32PathOperations(), new DefaultPathFormatConverter() )
		{
		}

		internal Win32FileSystem( IPathOperations pathOperations, IPathFormatConverter pathConverter )
			: base( pathOperations, pathConverter )
		{
		}

		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual bool Exists( string path )
		{
			Validate.ParamNotNullOrEmpty( path, "path" );
			Int64 size;
			return TryGetFileSizeInBytes( path, FileInfoRefreshPolicy.ReloadAlways, out size );
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual PathType GetPathType( string path )
		{
			Validate.ParamNotNullOrEmpty( path, "path" );
			path = _pathConverter.ConvertTo( path );
			// Paths that the base class ValidatePath rejects raise NotSupportedException instead
			// of yielding a path type.
			if ( ValidatePath( path ) != PathState.Valid )
				throw new NotSupportedException();
			// For paths like this: \\server\share\folder\desktop.ini
			var uncPath = _uncPathRepository.GetUncPath( path );
			if ( uncPath != null )
				return PathType.NetworkPath;
			// To tell if a path is virtual we call GetFileAttributes() and check for the FILE_ATTRIBUTE_REPARSE_POINT flag.
			string normalizedPath;
			// If normalization fails, or the attributes can't be read (the -1
			// INVALID_FILE_ATTRIBUTES result), the path falls through to FixedPath.
			if ( TryNormalizeLongPath( path, out normalizedPath ) )
			{
				try
				{
					var attributes = NativeMethods.GetFileAttributes( normalizedPath );
					if ( attributes != unchecked( (FileAttributes)(-1) ) )
					{
						// Any reparse point, such as a junction or symbolic link, is treated as
						// virtual.
						if ( BitField.AllBitsIn( (long)FileAttributes.ReparsePoint, (long)attributes ) )
							return PathType.VirtualPath;
					}
				}
				catch ( IOException )
				{
				}
			}
			return PathType.FixedPath;
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual bool IsFile( string path )
		{
			Validate.ParamNotNullOrEmpty( path, "path" );
			path = _pathConverter.ConvertTo( path );
			try
			{
				// True only when neither Directory nor ReparsePoint is set. Missing paths raise
				// FileNotFoundException or DirectoryNotFoundException, both IOExceptions, and
				// yield false. UnauthorizedAccessException is not an IOException, so it is not
				// caught.
				return !BitField.AnyBitsIn( (long)(FileAttributes.Directory | FileAttributes.ReparsePoint), (long)GetPathAttributes( path, FileInfoRefreshPolicy.ReloadAlways ) );
			}
			catch ( IOException )
			{
				return false;
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual bool IsDeletable( string path )
		{
			Validate.ParamNotNullOrEmpty( path, "path" );
			path = _pathConverter.ConvertTo( path );
			try
			{
				// Uses the cached policy, so an earlier lookup may answer without touching the
				// disk. A read-only, hidden or system attribute makes the path count as not
				// deletable.
				var attributes = GetPathAttributes( path, FileInfoRefreshPolicy.Cached );
				if ( BitField.AnyBitsIn( (long)NativeMethods.ReadOnlyHiddenAndSystemAttributes, (long)attributes ) )
					return false;
			}
			catch ( FileNotFoundException )
			{
				// A path that does not exist has nothing to delete, so it is reported as
				// deletable.
				return true;
			}
			catch ( Exception )
			{
				// Any other failure, such as access denied, is reported as not deletable.
				return false;
			}
			return true;
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual bool IsFolder( string path )
		{
			Validate.ParamNotNullOrEmpty( path, "path" );
			path = _pathConverter.ConvertTo( path );
			try
			{
				// Any set Directory bit counts, reparse-point folders included; an IOException
				// such as a missing path reports false.
				return BitField.AnyBitsIn( (long)FileAttributes.Directory, (long)GetPathAttributes( path, FileInfoRefreshPolicy.ReloadAlways ) );
			}
			catch ( IOException )
			{
				return false;
			}
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual FileAttributes GetPathAttributes( string path, FileInfoRefreshPolicy refreshPolicy )
		{
			Validate.ParamNotNullOrEmpty( path, "path" );
			path = _pathConverter.ConvertTo( path );
			var normalizedPath = NormalizeLongPath( path );
			CachedFileInformation cachedInfo;
			// Cached and ReloadFailuresOnly may answer from a successful cache entry; a failed
			// entry always falls through to a fresh query.
			if ( refreshPolicy != FileInfoRefreshPolicy.ReloadAlways )
			{
				if ( TryGetCachedInformation( path, out cachedInfo ) && !cachedInfo.IsFailed )
					return cachedInfo.Win32FileSystemInfo.FileAttributes;
			}
			Win32FileSystemInfo win32FileSystemInfo;
			if ( TryGetWin32FileSystemInfo( normalizedPath, out win32FileSystemInfo ) )
			{
				// A query that succeeds but carries the -1 attribute value is still treated as an
				// error.
				if ( win32FileSystemInfo.FileAttributes == unchecked( (FileAttributes)(-1) ) )
					throw GetExceptionFromLastWin32Error();
				// Stored under the converted path, matching the key the cache lookups use.
				UpdateCachedInformation( path, win32FileSystemInfo, false );
				return win32FileSystemInfo.FileAttributes;
			}
			throw GetExceptionFromLastWin32Error();
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		[SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId = "currentAttributes+1")]
		public virtual void AddPathAttributes( string path, params FileAttributes[] attributes )
		{
			path = _pathConverter.ConvertTo( path );
			// GetCombinedAttribute comes from the base class; when it yields no value, nothing is
			// changed.
			var combinedAttribute = GetCombinedAttribute( attributes );
			if ( !combinedAttribute.HasValue )
				return;
			// Only ReadOnly, Hidden and System may be added; anything else throws before the disk
			// is touched.
			ValidateNonReservedAttributes( combinedAttribute.Value );
			// Reads fresh attributes and ORs the request in. For example, current Archive|ReadOnly
			// plus ReadOnly gives the same value, so SetPathAttributes is skipped.
			var currentAttributes = GetPathAttributes( path, FileInfoRefreshPolicy.ReloadAlways );
			var newAttributes = currentAttributes | combinedAttribute.Value;
			if ( currentAttributes == newAttributes )
				return;
			SetPathAttributes( path, newAttributes );
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public override void RemovePathAttributes( string path, params FileAttributes[] attributes )
		{
			path = _pathConverter.ConvertTo( path );
			var combinedAttribute = GetCombinedAttribute( attributes );
			if ( !combinedAttribute.HasValue )
				return;
			ValidateNonReservedAttributes( combinedAttribute.Value );
			var currentAttributes = GetPathAttributes( path, FileInfoRefreshPolicy.ReloadAlways );
			// Clears only the requested bits. For example, ReadOnly|Hidden|Archive minus Hidden
			// leaves ReadOnly|Archive, which is written back.
			var newAttributes = currentAttributes & ~combinedAttribute.Value;
			if ( currentAttributes == newAttributes )
				return;
			SetPathAttributes( path, newAttributes );
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual void CreateDirectory( string directoryPath )
		{
			directoryPath = _pathConverter.ConvertTo( directoryPath );
			var normalizedPath = NormalizeLongPath( directoryPath );
			if ( !NativeMethods.CreateDirectory( normalizedPath, IntPtr.Zero ) )
			{
				// ERROR_ALREADY_EXISTS is only ignored when the existing item is a directory.
				var lastError = Marshal.GetLastWin32Error();
				// If the name is taken by a file rather than a folder, IsFolder is false and the
				// already-exists error goes to the caller.
				if ( lastError != (int)NativeMethods.Win32ErrorCodes.ErrorAlreadyExists || !IsFolder( directoryPath ) )
				{
					throw GetExceptionFromWin32Error( lastError );
				}
			}
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual void RemoveFolder( string directoryPath )
		{
			directoryPath = _pathConverter.ConvertTo( directoryPath );
			var normalizedPath = NormalizeLongPath( directoryPath );
			// Win32 RemoveDirectory removes only empty folders; any failure is raised as the
			// mapped exception.
			if ( !NativeMethods.RemoveDirectory( normalizedPath ) )
				throw GetExceptionFromLastWin32Error();
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual bool TryRemoveFolder( string directoryPath )
		{
			directoryPath = _pathConverter.ConvertTo( directoryPath );
			var normalizedPath = NormalizeLongPath( directoryPath );
			if ( !NativeMethods.RemoveDirectory( normalizedPath ) )
			{
				try
				{
					// The call still counts as a success if no folder is left at the path, for
					// example when it was already gone, because IsFolder returns false for missing
					// paths. A folder that remains, such as a non-empty one, gives false.
					return !IsFolder( directoryPath );
				}
				catch ( UnauthorizedAccessException )
				{
					return false;
				}
			}
			return true;
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual void MoveDirectory( string sourceDirectoryPath, string destinationDirectoryPath )
		{
			Validate.ParamNotNullOrEmpty( sourceDirectoryPath, "sourceDirectoryPath" );
			Validate.ParamNotNullOrEmpty( destinationDirectoryPath, "destinationDirectoryPath" );
			sourceDirectoryPath = _pathConverter.ConvertTo( sourceDirectoryPath );
			destinationDirectoryPath = _pathConverter.ConvertTo( destinationDirectoryPath );
			// Length rule: a source of at most 256 characters needs a destination of at most 256,
			// while a longer source only needs a destination no longer than itself. For example, a
			// 300-character source with a 310-character destination throws PathTooLongException
			// before any native call.
			if ( sourceDirectoryPath.Length <= NativePathLimit )
			{
				if ( destinationDirectoryPath.Length > NativePathLimit )
					throw new PathTooLongException();
			}
			else if ( destinationDirectoryPath.Length > sourceDirectoryPath.Length )
				throw new PathTooLongException();
			// MoveFileEx is called with only the Transactional flag, and a failure is mapped from
			// the error code read right after the call.
			if ( !NativeMethods.MoveFileEx( NormalizeLongPath( sourceDirectoryPath ), NormalizeLongPath( destinationDirectoryPath ), MoveFileFlags.Transactional ) )
				throw GetExceptionFromWin32Error( Marshal.GetLastWin32Error() );
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual Stream OpenFile( string path, FileMode mode, FileAccess access )
		{
			Validate.ParamNotNullOrEmpty( path, "path" );
			path = _pathConverter.ConvertTo( path );
			// Defaults to FileShare.Read, so other handles may read but not write while the stream
			// is open.
			return OpenFile( path, mode, access, FileShare.Read );
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual Stream OpenFile( string path, FileMode mode, FileAccess access, FileShare share )
		{
			Validate.ParamNotNullOrEmpty( path, "path" );
			path = _pathConverter.ConvertTo( path );
			var normalizedPath = NormalizeLongPath( path );
			// mode and share are cast straight to native values. This relies on FileMode's values
			// 1 to 5 and FileShare's flags matching CreateFile's creation dispositions and share
			// flags. No security attributes, flags or template are passed.
			var fileHandle = NativeMethods.CreateFile( normalizedPath, (uint)GetUnderlyingAccess( access ), (uint)share, IntPtr.Zero, (uint)mode, 0, IntPtr.Zero );
			if ( fileHandle.IsInvalid )
				throw GetExceptionFromLastWin32Error();
			// The returned FileStream takes over the handle, so disposing the stream closes it.
			return new FileStream( fileHandle, access );
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual void RemoveFile( string filePath )
		{
			// When the try form fails, the exception is built from whatever Win32 error was
			// recorded last.
			if ( !TryRemoveFile( filePath ) )
				throw GetExceptionFromLastWin32Error();
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual bool TryRemoveFile( string filePath )
		{
			Validate.ParamNotNullOrEmpty( filePath, "filePath" );
			filePath = _pathConverter.ConvertTo( filePath );
			var normalizedPath = NormalizeLongPath( filePath );
			if ( !NativeMethods.DeleteFile( normalizedPath ) )
			{
				// If we didn't have permissions the first time around, remove the ReadOnly attribute and try again.
				// If there were any errors, like because the file didn't exist, we'll just fail here.
				int lastError = Marshal.GetLastWin32Error();
				switch ( lastError )
				{
					// A missing file is treated as already deleted.
					case (int)NativeMethods.Win32ErrorCodes.ErrorFileNotFound:
						return true;
					case (int)NativeMethods.Win32ErrorCodes.ErrorAccessDenied:
						// TryRemovePathAttributes comes from the base class; only if it succeeds
						// is the delete retried, once.
						if ( TryRemovePathAttributes( filePath, FileAttributes.ReadOnly, FileAttributes.Hidden, FileAttributes.System ) )
						{
							if ( NativeMethods.DeleteFile( normalizedPath ) )
								return true;
						}
						break;
				}
				try
				{
					// Any remaining failure still counts as a success if nothing file-like is left
					// at the path, for example when another process removed it in the meantime.
					return !IsFile( filePath );
				}
				catch ( UnauthorizedAccessException )
				{
					return false;
				}
			}
			return true;
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual void MoveFile( string sourceFilePath, string destinationFilePath, MoveFileFlags flags )
		{
			if ( !TryMoveFile( sourceFilePath, destinationFilePath, flags ) )
				throw GetExceptionFromLastWin32Error();
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual bool TryMoveFile( string sourceFilePath, string destinationFilePath, MoveFileFlags flags )
		{
			Validate.ParamNotNullOrEmpty( sourceFilePath, "sourceFilePath" );
			Validate.ParamNotNullOrEmpty( destinationFilePath, "destinationFilePath" );
			sourceFilePath = _pathConverter.ConvertTo( sourceFilePath );
			destinationFilePath = _pathConverter.ConvertTo( destinationFilePath );
			// Same length rule as MoveDirectory, but a violation returns false instead of
			// throwing.
			if ( sourceFilePath.Length <= NativePathLimit )
			{
				if ( destinationFilePath.Length > NativePathLimit )
					return false;
			}
			else if ( destinationFilePath.Length > sourceFilePath.Length )
				return false;
			// Unlike MoveDirectory, this passes the caller's flags through unchanged.
			return NativeMethods.MoveFileEx( NormalizeLongPath( sourceFilePath ), NormalizeLongPath( destinationFilePath ), flags );
		}

		/// <summary>
		/// Copies a file piece by piece, reporting each piece to progress and stopping with
		/// OperationCanceledException once progress is cancelled (the media transport's copy).
		/// failIfExists refuses to overwrite an existing destination.
		/// </summary>
		public static void CopyFileEx( string sourceFilePath, string destinationFilePath, bool failIfExists, StreamBuilders.CopyFileProgress progress )
		{
			// One 1 MiB buffer is reused for every piece. For example, a 2.5 MiB file gives three
			// reports, at 1,048,576, 2,097,152 and 2,621,440 bytes.
			var buffer = new byte[1048576];
			// Paths go to FileStream as given, without the path converter or long-path prefix used
			// elsewhere in this class. Other handles can still read the source during the copy.
			using ( var input = new FileStream( sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read ) )
			using ( var output = new FileStream( destinationFilePath, failIfExists ? FileMode.CreateNew : FileMode.Create, FileAccess.Write ) )
			{
				long totalLength = input.Length;
				long position = 0;
				int read;
				progress.Start();
				while ( ( read = input.Read( buffer, 0, buffer.Length ) ) > 0 )
				{
					// Cancellation is checked after each read and before that piece is written, so
					// pieces written before cancellation stay in the destination file.
					if ( progress.IsCancelled )
						throw new OperationCanceledException( "The copy of " + progress.FriendlyName + " was cancelled." );
					output.Write( buffer, 0, read );
					position += read;
					// Reports the running position, the total length taken when the copy started,
					// and the size of this piece.
					progress.Report( position, totalLength, read );
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual void CopyFile( string sourceFilePath, string destinationFilePath, bool overwrite )
		{
			Validate.ParamNotNullOrEmpty( sourceFilePath, "sourceFilePath" );
			Validate.ParamNotNullOrEmpty( destinationFilePath, "destinationFilePath" );
			sourceFilePath = _pathConverter.ConvertTo( sourceFilePath );
			destinationFilePath = _pathConverter.ConvertTo( destinationFilePath );
			// Win32 CopyFile's third argument means fail-if-exists, hence the negated overwrite
			// flag.
			if ( !NativeMethods.CopyFile( NormalizeLongPath( sourceFilePath ), NormalizeLongPath( destinationFilePath ), !overwrite ) )
				throw GetExceptionFromLastWin32Error();
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual bool DirectoryHasWriteAccess( string directoryPath )
		{
			Validate.ParamNotNullOrEmpty( directoryPath, "directoryPath" );
			directoryPath = _pathConverter.ConvertTo( directoryPath );
			// Checks the folder's rules against the Windows identity the code is currently running
			// as.
			return HasWriteAccess( WindowsIdentity.GetCurrent(), directoryPath );
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public override DirectoryListing ListDirectory( string parentDirectory )
		{
			var listing = new DirectoryListing();
			// Virtual (reparse-point) folders are listed as empty rather than enumerated;
			// GetPathType converts the raw path itself.
			if ( GetPathType( parentDirectory ) == PathType.VirtualPath )
				return listing;
			parentDirectory = _pathConverter.ConvertTo( parentDirectory );
			var normalizedPath = NormalizeLongPath( parentDirectory );
			// FindFirstFile needs a wildcard pattern, so the normalized folder path gets one
			// appended.
			string findFirstFilePattern = GetFindFirstFilePattern( normalizedPath );
			Win32FindData findFileData;
			using ( var findHandle = NativeMethods.FindFirstFile( findFirstFilePattern, out findFileData ) )
			{
				// A failed FindFirstFile, such as for a missing folder, throws the mapped
				// exception instead of returning an empty listing.
				if ( !findHandle.IsInvalid )
				{
					do
					{
						// Why don't we just use FileInfo.Attributes == FlleAttributes.Directory?
						//   Because the directory could be flagged with other attributes,
						//   like System, which we wouldn't want to treat as a regular file.
						//   And we couldn't just use FlleAttributes.Hidden, because that is
						//   correct in some cases, but certain system files (like desktop.ini)
						//   are always flagged as hidden.
						if ( (findFileData.dwFileAttributes & FileAttributes.Directory) != 0 )
						{
							// Skips the . and .. entries so only real children are listed.
							if ( findFileData.cFileName != "." && findFileData.cFileName != ".." )
							{
								// Listed paths are built from the converted folder, not the
								// normalized one, and converted back for the caller.
								var combinedPath = Path.Combine( parentDirectory, findFileData.cFileName );
								var convertedPath = _pathConverter.ConvertBack( combinedPath );
								listing.Folders.Add( convertedPath );
							}
						}
						else
						{
							string combinedPath = Path.Combine( parentDirectory, findFileData.cFileName );
							CachedFileInformation cachedInformation;
							// The find data seeds the cache only when no entry exists yet, so an
							// existing entry, even a failed one, is kept.
							if ( !TryGetCachedInformation( combinedPath, out cachedInformation ) )
							{
								var fileInfo = new Win32FileSystemInfo( findFileData );
								UpdateCachedInformation( combinedPath, fileInfo, false );
							}
							listing.Files.Add( _pathConverter.ConvertBack( combinedPath ) );
						}
					}
					while ( NativeMethods.FindNextFile( findHandle, out findFileData ) );
				}
				else
					throw GetExceptionFromLastWin32Error();
			}
			return listing;
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		private string GetFindFirstFilePattern( [NotNull] string folderPath )
		{
			var sb = new StringBuilder( folderPath );
			// For example, \\?\C:\data becomes \\?\C:\data\*, while a root such as \\?\C:\ becomes
			// \\?\C:\*.
			sb.Append( folderPath.EndsWith( DirectorySeperator ) ? "*" : @"\*" );
			return sb.ToString();
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual IFileSystemInfo GetFileSystemInfo( string path )
		{
			path = _pathConverter.ConvertTo( path );
			CachedFileInformation cachedResult;
			// Any cached entry answers, a failed one included, so a path that once failed keeps
			// reporting its default info until another method refreshes the entry.
			if ( !TryGetCachedInformation( path, out cachedResult ) )
			{
				Win32FileSystemInfo win32FileSystemInfo;
				bool syncSuccess = TryGetWin32FileSystemInfo( path, out win32FileSystemInfo );
				// A failed query is cached too, holding the default info with IsFailed set.
				cachedResult = UpdateCachedInformation( path, win32FileSystemInfo, syncSuccess == false );
			}
			return cachedResult.Win32FileSystemInfo;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual bool TrySetLastWriteTimeUtc( string filePath, DateTime creationTime )
		{
			filePath = _pathConverter.ConvertTo( filePath );
			// Goes through FileInfo on the converted path, without the long-path prefix. Errors
			// from the setter propagate, so true comes back only when the write completed.
			var file = new FileInfo( filePath );
			file.LastWriteTimeUtc = creationTime;
			return true;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual FileDescriptor GetFileDescriptor( string path )
		{
			path = _pathConverter.ConvertTo( path );
			// Folders are rejected. IsFolder reports false for a missing path, so that case goes
			// on to the lookup below.
			if ( IsFolder( path ) )
				throw new InvalidOperationException( "path must correspond to a file" );
			CachedFileInformation cachedInformation = null;
			// GetFileSystemInfo fills the cache on a miss, so the lookup that follows normally
			// finds an entry and shows whether it failed.
			var win32FileSystemInfo = (Win32FileSystemInfo)GetFileSystemInfo( path );
			if ( !TryGetCachedInformation( path, out cachedInformation ) )
				throw new InvalidOperationException( "Cached info not found." );
			FileDescriptor descriptor;
			descriptor = new FileDescriptor();
			descriptor.FileName = path;
			// The FILETIME value is split into 32-bit halves, and the size the same way. For
			// example, 5,000,000,000 bytes gives high 1 and low 705,032,704.
			var ftls = win32FileSystemInfo.LastWriteTime.ToFileTimeUtc();
			descriptor.LastWriteTime.dwHighDateTime = (Int32)(ftls >> 32);
			descriptor.LastWriteTime.dwLowDateTime = (Int32)(ftls & 0x00000000FFFFFFFF);
			// A failed entry reports size zero, while the write time still comes from the default
			// info.
			descriptor.FileSizeHigh = cachedInformation.IsFailed ? 0u : (UInt32)(win32FileSystemInfo.Size >> 32);
			descriptor.FileSizeLow = cachedInformation.IsFailed ? 0u : (UInt32)(win32FileSystemInfo.Size & 0x00000000FFFFFFFF);
			descriptor.Flags = FileDescriptorFlags.FileSize | FileDescriptorFlags.LastWriteTime;
			return descriptor;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual bool TryGetFileSizeInBytes( string filePath, FileInfoRefreshPolicy policy, out long size )
		{
			Validate.ParamNotNullOrEmpty( filePath, "filePath" );
			filePath = _pathConverter.ConvertTo( filePath );
			CachedFileInformation cachedInfo;
			// hasCachedInfo is true only for an entry that exists and did not fail.
			var hasCachedInfo = TryGetCachedInformation( filePath, out cachedInfo ) && !cachedInfo.IsFailed;
			if ( policy != FileInfoRefreshPolicy.ReloadAlways )
			{
				if ( hasCachedInfo )
				{
					// Cached and ReloadFailuresOnly both answer from such an entry without
					// touching the disk or network; ReloadAlways always queries again.
					if ( policy == FileInfoRefreshPolicy.Cached ||
					     (policy == FileInfoRefreshPolicy.ReloadFailuresOnly && !cachedInfo.IsFailed) )
					{
						size = cachedInfo.Win32FileSystemInfo.Size;
						return !cachedInfo.IsFailed;
					}
				}
			}
			// A UNC path remembered in an earlier entry, even a failed one, is reused so the
			// repository isn't asked again.
			var uncPath = cachedInfo == null ? null : cachedInfo.UncPath;
			// The last time we tried the path was a failure, so it could still be a failure.
			// Refresh the state again.
			// If the system wasn't available before (which doesn't seems to matter), it might be available
			// now, so we have to re-check.
			bool syncSuccess = false;
			var win32FileSystemInfo = new Win32FileSystemInfo();
			// Any exception from the UNC lookup, ping or query is swallowed and leaves syncSuccess
			// false, so the call ends as a failed cache entry.
			try
			{
				if ( uncPath == null )
					uncPath = _uncPathRepository.GetUncPath( filePath );
				if ( uncPath != null )
				{
					// A host-only UNC path has no file to query. A successful ping counts as
					// success while the info stays at its defaults, so the size is zero.
					if ( uncPath.IsHostNameOnly )
					{
						syncSuccess = new NetworkPing().Send( uncPath );
					}
					else
					{
						bool attempted;
						// NetworkMethods runs the query on the normalization-disabled form of the
						// UNC path. If it reports that the call was not attempted, the result
						// counts as a failure.
						syncSuccess = NetworkMethods.Instance.Call( uncPath, () => TryGetWin32FileSystemInfo( uncPath.WithDisabledNormalization, out win32FileSystemInfo ), out attempted );
						if ( !attempted )
							syncSuccess = false;
					}
				}
				else
				{
					// Local paths are queried directly.
					syncSuccess = TryGetWin32FileSystemInfo( filePath, out win32FileSystemInfo );
				}
			}
			catch ( Exception )
			{
			}
			// Every path through here rewrites the entry, failures included, and keeps the UNC
			// path for the next call.
			var updatedInfo = UpdateCachedInformation( filePath, win32FileSystemInfo, !syncSuccess, uncPath );
			size = updatedInfo.Win32FileSystemInfo.Size;
			return !updatedInfo.IsFailed;
		}

		private bool TryGetWin32FileSystemInfo( string path, out Win32FileSystemInfo win32FileSystemInfo )
		{
			// Starts from default info, so callers see empty values when the lookup fails.
			win32FileSystemInfo = new Win32FileSystemInfo();
			string normalizedPath;
			// Paths that can't be normalized because of argument errors or excess length return
			// false rather than throw; other normalization errors still propagate.
			if ( !TryNormalizeLongPath( path, out normalizedPath ) )
				return false;
			Win32FileAttributeData attributeData;
			// GetFileExInfoStandard returns attributes, times and size in one call without opening
			// the file.
			if ( NativeMethods.GetFileAttributesEx( normalizedPath, GetFileexInfoLevels.GetFileExInfoStandard, out attributeData ) )
			{
				win32FileSystemInfo = new Win32FileSystemInfo( attributeData );
				return true;
			}
			return false;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual FileSystemWatcher WatchFolder( string folderPath, bool includeSubfolders, string pattern )
		{
			folderPath = _pathConverter.ConvertTo( folderPath );
			// A path that is not a folder fails with ArgumentException, and a virtual folder with
			// InvalidOperationException.
			Validate.AssertIsTrue<ArgumentException>( IsFolder( folderPath ) );
			if ( GetPathType( folderPath ) == PathType.VirtualPath )
				throw new InvalidOperationException();
			// FileSystemWatcher does not accept a path for the Filter property. Honestly, Microsoft,
			// couldn't you just ignore it in that case, or throw an exception? That would be
			// better than silent failure.
			// https://social.msdn.microsoft.com/Forums/vstudio/en-US/12c73b89-75a0-4502-a5ee-6d6e079f5d1a/filesystemwatcher-returns-error-when-filter-is-set-to-c7zip
			var watcher = new FileSystemWatcher
			              {
				              IncludeSubdirectories = includeSubfolders,
				              Path = folderPath,
			              };
			// A null pattern leaves FileSystemWatcher's default filter in place.
			if ( pattern != null )
				watcher.Filter = pattern;
			// The watcher comes back with EnableRaisingEvents still false, so the caller must turn
			// it on and owns its disposal.
			return watcher;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public void StartProcess( string originalPath )
		{
			originalPath = _pathConverter.ConvertTo( originalPath );
			// Starts whatever the converted path names through Process.Start; the returned Process
			// is discarded.
			Process.Start( originalPath );
		}

		public static string NormalizeLongPath( [NotNull] string path )
		{
			Validate.ParamNotNullOrEmpty( path, "path" );
			// The first buffer is sized to the input plus a terminator. When GetFullPathName
			// returns a larger number, that number is the size it needs, so the buffer grows and
			// the call repeats once.
			var sb = new StringBuilder( path.Length + 1 );
			var capacity = (uint)sb.Capacity;
			uint fullPathLength = NativeMethods.GetFullPathName( path, capacity, sb, IntPtr.Zero );
			if ( fullPathLength > sb.Capacity )
			{
				sb.Capacity = (int)fullPathLength;
				fullPathLength = NativeMethods.GetFullPathName( path, fullPathLength, sb, IntPtr.Zero );
			}
			// Zero means GetFullPathName failed, and the last Win32 error is thrown.
			if ( fullPathLength == 0u )
				throw GetExceptionFromLastWin32Error();
			// Resolved paths over 32000 characters are refused with ErrorFilenameExcedRange, which
			// maps to PathTooLongException.
			if ( fullPathLength > MaxLongPathLimit )
				throw GetExceptionFromWin32Error( (int)NativeMethods.Win32ErrorCodes.ErrorFilenameExcedRange );
			string uncLocalPath, uncRemainingPath;
			// UNC detection runs on the original input, not the resolved one. Local paths get the
			// long-path prefix, so C:\a\..\b.txt becomes \\?\C:\b.txt.
			if ( !UncPath.CheckIsUncPath( path, out uncLocalPath, out uncRemainingPath ) )
				return AddLongPathPrefix( sb.ToString() );
			// UNC paths return the UncPath's normalization-disabled form instead of the resolved
			// buffer.
			var uncPath = new UncPath( path, uncLocalPath, uncRemainingPath );
			return uncPath.WithDisabledNormalization;
		}

		public static string AddLongPathPrefix( string path )
		{
			// An already prefixed path comes back unchanged, so repeated calls add nothing.
			if ( !path.StartsWith( LongPathPrefix ) )
				return LongPathPrefix + path;
			return path;
		}
		
		public static string RemoveLongPathPrefix( string normalizedPath )
		{
			// For example, \\?\UNC\server\share becomes \\server\share and \\?\C:\x becomes C:\x.
			// The UNC form is checked first because it also starts with the plain prefix.
			if ( normalizedPath.StartsWith( @"\\?\UNC\" ) )
				return UncPrefix + normalizedPath.Substring( @"\\?\UNC\".Length );
			if ( normalizedPath.StartsWith( LongPathPrefix ) )
				return normalizedPath.Substring( LongPathPrefix.Length );
			return normalizedPath;
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		protected override IFileVolume CreateFileVolume( IFolderPath rootPath )
		{
			Validate.ParamNotNull( rootPath, "rootPath" );
			// Network roots get a NetworkFileVolume; fixed and virtual roots share FileVolume.
			if ( rootPath.PathType != PathType.NetworkPath )
				return new FileVolume( rootPath );
			return new NetworkFileVolume( rootPath );
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		private CachedFileInformation UpdateCachedInformation( string filePath, Win32FileSystemInfo fileInfo, bool isFailed, UncPath uncPath )
		{
			// Holding the lock across both steps keeps other threads from seeing the new entry
			// without its UncPath. The nested lock in the three-argument overload is re-entered by
			// the same thread, which C# lock allows.
			lock ( _cachedPathInformationLock )
			{
				var cachedInformation = UpdateCachedInformation( filePath, fileInfo, isFailed );
				cachedInformation.UncPath = uncPath;
				return cachedInformation;
			}
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		private CachedFileInformation UpdateCachedInformation( string filePath, Win32FileSystemInfo fileInfo, bool isFailed )
		{
			lock ( _cachedPathInformationLock )
			{
				// Each update stores a new entry, so any UncPath on the old entry is dropped
				// unless the four-argument overload sets it again.
				_cachedPathInformation[filePath] = new CachedFileInformation( fileInfo, isFailed );
				return _cachedPathInformation[filePath];
			}
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		private bool TryGetCachedInformation( string filePath, out CachedFileInformation cachedInfo )
		{
			lock ( _cachedPathInformationLock )
			{
				return _cachedPathInformation.TryGetValue( filePath, out cachedInfo );
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "No idea how to simplify this; need to talk to Sam.")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This algorithm is ordained by Microsoft.")]
		private bool HasWriteAccess( WindowsIdentity user, string directoryPath )
		{
			// https://msdn.microsoft.com/en-us/library/bb445659.aspx
			var hasWriteAccess = false;
			try
			{
				// Paths over MaxPathLimit throw PathTooLongException, which none of the catches
				// below handle, so it reaches the caller.
				if ( directoryPath.Length > MaxPathLimit )
					throw new PathTooLongException();
				var directorySecurity = Directory.GetAccessControl( directoryPath );
				// Reads explicit and inherited rules with their identities as SIDs, which is what
				// makes the cast below hold.
				var collection = directorySecurity.GetAccessRules( true, true, typeof( SecurityIdentifier ) );
				foreach ( FileSystemAccessRule accessRule in collection )
				{
					var identityReference = (SecurityIdentifier)accessRule.IdentityReference;
					// A rule must grant both WriteData and the full Write set; other rules are
					// skipped.
					if ( (accessRule.FileSystemRights & FileSystemRights.WriteData) != FileSystemRights.WriteData )
						continue;
					if ( (accessRule.FileSystemRights & FileSystemRights.Write) != FileSystemRights.Write )
						continue;
					// An account SID must be the user itself; any other SID, such as a built-in
					// group, must be among the user's groups.
					if ( (identityReference.IsAccountSid() && user.User == identityReference) ||
					     (!identityReference.IsAccountSid() && user.Groups.Contains( identityReference )) )
					{
						// A matching deny ends the scan at once with false. A matching allow sets
						// true but the scan goes on, so a later deny can still override it.
						if ( accessRule.AccessControlType == AccessControlType.Deny )
						{
							hasWriteAccess = false;
							break;
						}
						hasWriteAccess = true;
					}
				}
			}
			catch ( DirectoryNotFoundException )
			{
				// A missing folder, or a security, access or invalid-operation error, all report
				// no write access.
				return false;
			}
			catch ( SecurityException )
			{
				return false;
			}
			catch ( UnauthorizedAccessException )
			{
				return false;
			}
			catch ( InvalidOperationException )
			{
				return false;
			}
			return hasWriteAccess;
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		private static void ValidateNonReservedAttributes( FileAttributes attribute)
		{
			// For example, Archive or Directory fails here, while ReadOnly|Hidden passes.
			if ( (attribute & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System)) != 0 )
				throw new InvalidOperationException();
		}

		private static bool TryNormalizeLongPath( string path, out string result )
		{
			try
			{
				// Only argument and path-too-long errors become false; any other exception from
				// NormalizeLongPath passes through.
				result = NormalizeLongPath( path );
				return true;
			}
			catch ( ArgumentException )
			{
			}
			catch ( PathTooLongException )
			{
			}
			result = null;
			return false;
		}

		private static Exception GetExceptionFromLastWin32Error()
		{
			// Must run right after the failing native call, before anything else can reset the
			// thread's last error.
			return GetExceptionFromWin32Error( Marshal.GetLastWin32Error() );
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		private static Exception GetExceptionFromWin32Error( int errorCode )
		{
			// The message is fetched before the switch, so even the two cases that discard it
			// depend on FormatMessage succeeding.
			var message = GetMessageFromErrorCode( errorCode );
			switch ( (NativeMethods.Win32ErrorCodes)errorCode )
			{
				case NativeMethods.Win32ErrorCodes.ErrorFileNotFound:
					return new FileNotFoundException( message );
				case NativeMethods.Win32ErrorCodes.ErrorPathNotFound:
					return new DirectoryNotFoundException( message );
				case NativeMethods.Win32ErrorCodes.ErrorAccessDenied:
					return new UnauthorizedAccessException( message );
				case NativeMethods.Win32ErrorCodes.ErrorSharingViolation:
					return new FileInUseException( message );
				case NativeMethods.Win32ErrorCodes.ErrorFilenameExcedRange:
					return new PathTooLongException( message );
				case NativeMethods.Win32ErrorCodes.ErrorInvalidDrive:
					return new DriveNotFoundException( message );
				case NativeMethods.Win32ErrorCodes.ErrorOperationAborted:
					return new OperationCanceledException( message );
				case NativeMethods.Win32ErrorCodes.ErrorInvalidName:
					return new InvalidCharacterInPathException();
				case NativeMethods.Win32ErrorCodes.ErrorBadNetPath:
				case NativeMethods.Win32ErrorCodes.ErrorBadNetName:
					return new NetworkPathNotReadyException();
				default:
					// Unmapped codes become a plain IOException whose HResult is built from the
					// Win32 code.
					return new IOException( message, NativeMethods.MakeHRFromErrorCode( errorCode ) );
			}
		}
		
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		private static string GetMessageFromErrorCode( int errorCode )
		{
			// The 512-character buffer holds the system text. If FormatMessage finds no text for
			// the code it returns zero, and this throws InvalidOperationException instead of
			// returning a message.
			var sb = new StringBuilder( 512 );
			int size = NativeMethods.FormatMessage( (int)(NativeMethods.FormatMessageFlags.FORMAT_MESSAGE_IGNORE_INSERTS |
			                                        NativeMethods.FormatMessageFlags.FORMAT_MESSAGE_FROM_SYSTEM |
			                                        NativeMethods.FormatMessageFlags.FORMAT_MESSAGE_ARGUMENT_ARRAY),
			                                        IntPtr.Zero, errorCode, 0, sb, sb.Capacity,
			                                        IntPtr.Zero );
			Validate.AssertIsTrue<InvalidOperationException>( size != 0 );
			return sb.ToString();
		}
		
		private static EFileAccess GetUnderlyingAccess( FileAccess access )
		{
			// Maps FileAccess to generic Win32 rights; a value outside its three members throws
			// ArgumentOutOfRangeException.
			switch ( access )
			{
				case FileAccess.Read:
					return EFileAccess.GenericRead;
				case FileAccess.Write:
					return EFileAccess.GenericWrite;
				case FileAccess.ReadWrite:
					return EFileAccess.GenericRead | EFileAccess.GenericWrite;
				default:
					throw new ArgumentOutOfRangeException( "access" );
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		private void SetPathAttributes( string path, FileAttributes newAttributes )
		{
			var normalizedPath = NormalizeLongPath( path );
			// The new value replaces the whole attribute set, so callers pass the full desired
			// value.
			if ( !NativeMethods.SetFileAttributes( normalizedPath, (uint)newAttributes ) )
				throw GetExceptionFromLastWin32Error();
			Win32FileSystemInfo win32FileSystemInfo;
			// After a successful write the cache is refreshed; if the re-read fails, the previous
			// entry stays.
			if ( TryGetWin32FileSystemInfo( path, out win32FileSystemInfo ) )
				UpdateCachedInformation( path, win32FileSystemInfo, false );
		}

		/// <summary>
		/// Gets the max path limit for this <see cref="Win32FileSystem" />.
		/// </summary>
		/// <value>The max path limit.</value>
		public int MaxPathLimit => Win32FileSystemMaxPathLength;

		/// <summary>
		/// Cache entry that pairs the last queried info with whether that query failed, plus the
		/// UNC path resolved for it, if any.
		/// </summary>
		private class CachedFileInformation
		{
			internal CachedFileInformation( [NotNull] Win32FileSystemInfo win32FileSystemInfo, bool isFailed )
			{
				Win32FileSystemInfo = win32FileSystemInfo;
				IsFailed = isFailed;
			}
			
			/// <summary>
			/// Set when the query behind this entry failed. The policy-based lookups query again
			/// rather than answer from such an entry, while GetFileSystemInfo still returns it.
			/// </summary>
			internal bool IsFailed { get; private set; }
			
			[NotNull]
			internal Win32FileSystemInfo Win32FileSystemInfo { get; private set; }
			
			/// <summary>
			/// Only TryGetFileSizeInBytes sets this, through the four-argument update; other
			/// updates leave it null.
			/// </summary>
			[CanBeNull]
			internal UncPath UncPath { get; set; }
		}
	}
}
