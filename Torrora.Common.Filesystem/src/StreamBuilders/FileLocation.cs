/*
 * Wraps a single file path as a location. It exposes the path's name parts, builds a stream over
 * the file's contents on first request, and opens write streams to the file. Most getters return
 * null when the path is null, while FileType returns an empty string. The stream builder, once
 * created, belongs to this instance and is released in Dispose.
 */
using System;
using System.IO;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem.StreamBuilders {
	public class FileLocation : DisposableBase, IFileLocation, ILocation {
		/// <summary>
		/// Fixed at construction from the path's extension and never recomputed.
		/// </summary>
		private readonly string _fileType;
		private readonly IFilePath _filePath;
		private readonly bool _isHidden;
		/// <summary>
		/// Stays null until the StreamBuilder getter first runs with a non-null path.
		/// </summary>
		private StreamBuilder _streamBuilder;

		public FileLocation(IFilePath filePath)
			: this(filePath, false) {
		}

		public FileLocation(IFilePath filePath, bool isHidden) {
			_filePath = filePath;
			// A null path gives an empty file type instead of throwing.
			_fileType = filePath == null ? String.Empty : filePath.FileExtension;
			_streamBuilder = null;
			_isHidden = isHidden;
		}

		#region IFileLocation Members

		public bool IsTransformable {
			get { return false; }
		}

		public virtual IFilePath FilePath {
			get { return _filePath; }
		}

		public IFullPath FullPath {
			get { return _filePath; }
		}

		public IFolderPath RootFolderPath {
			get { return _filePath == null ? null : _filePath.RootFolderPath; }
		}

		public string FileNameWithoutExtension {
			// Derived from LeafName, so "report.txt" gives "report".
			get { return LeafName == null ? null : System.IO.Path.GetFileNameWithoutExtension(LeafName); }
		}

		public string LeafName {
			get { return _filePath == null ? null : _filePath.FileName; }
		}

		public string OriginalPath {
			get { return _filePath == null ? null : _filePath.OriginalPath; }
		}

		public string FileExtension {
			get { return _filePath == null ? null : _filePath.FileExtension; }
		}

		public string FileType {
			get { return _fileType; }
		}

		public virtual IStreamBuilder StreamBuilder {
			get {
				if (_filePath != null) {
					// The builder is created on first use and reused afterwards. It appends the
					// whole file in pieces of at most FileSegment.MaxSize and is disposed together
					// with this location.
					if (_streamBuilder == null) {
						_streamBuilder = new StreamBuilder();
						_streamBuilder.AppendFile(_filePath, FileSegment.MaxSize);
					}
					return _streamBuilder;
				}
				else {
					return null;
				}
			}
		}

		public string FriendlyName {
			get {
				if (_filePath == null) {
					return null;
				}
				return _filePath.OriginalPath;
			}
		}

		/// <summary>
		/// A null path yields null instead of throwing. Each call opens a new stream, and this
		/// class keeps no reference to it.
		/// </summary>
		public virtual Stream GetOutputStream() {
			if (_filePath == null) {
				return null;
			}
			return _filePath.OpenWrite();
		}

		#endregion

		/// <summary>
		/// This has an effect only for a location built with isHidden true and a non-null path. It
		/// runs only when a caller invokes it, not at construction.
		/// </summary>
		public void SetFileAttributes() {
			if (_isHidden && (_filePath != null)) {
				((IFullPath)_filePath).AddPathAttributes(FileAttributes.Hidden);
			}
		}

		protected override void Dispose(bool disposing) {
			// Only a builder that was actually created is disposed. The file path itself is left
			// alone.
			if (disposing && _streamBuilder != null) {
				_streamBuilder.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
