/*
 * Wraps a folder path as a location with the same name accessors as FileLocation, but without byte
 * content or an extension. Name getters return null when the location is null. Nothing here holds
 * resources, so the class is not disposable.
 */
using System;
using System.Runtime;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem.StreamBuilders {
	public class FolderLocation : ILocation {
		private readonly IFolderPath _location;

		public FolderLocation(IFolderPath location) {
			_location = location;
		}

		public bool IsTransformable {
			get { return false; }
		}

		public virtual IFolderPath Location {
			get { return _location; }
		}

		public IFullPath FullPath {
			get { return _location; }
		}

		public IFolderPath RootFolderPath {
			get { return _location == null ? null : _location.RootFolderPath; }
		}

		public string FileNameWithoutExtension {
			// A dotted folder name loses its last part, so "photos.old" gives "photos".
			get { return LeafName == null ? null : System.IO.Path.GetFileNameWithoutExtension(LeafName); }
		}

		public string LeafName {
			get { return _location == null ? null : _location.FolderName; }
		}

		public string OriginalPath {
			get { return _location == null ? null : _location.OriginalPath; }
		}

		public string FileExtension {
			// This is empty even when the location is null, unlike FileLocation, which returns
			// null in that case.
			get { return string.Empty; }
		}

		public virtual IStreamBuilder StreamBuilder {
			// A folder has no byte content, so asking for a stream builder always throws.
			get { throw new InvalidOperationException("Can't build a stream on a folder location."); }
		}

		#region ILocation Members

		public string FriendlyName {
			get {
				// A null location gives a null name, as in FileLocation.
				if (_location == null) {
					return null;
				}
				return _location.OriginalPath;
			}
		}

		#endregion
	}
}
