/*
 * Base for the device path assigners. It holds the destination root, a PathValidator built from a
 * PathNamer and the given identity detector, and the device copy length limit used by the
 * subclasses. Subclasses supply the four-argument GetPathOnDevice, and the three-argument form
 * forwards to it.
 */
namespace Torrora.Media.Device.PathAssignment
{
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using Torrora.Common.Filesystem;
	using Torrora.Media.Docs;
	using Torrora.Media.Pictures;
	using Torrora.Media.Videos;

	public abstract class PathAssigner : IPathAssigner
	{
		protected readonly IFolderPath _mediaRootPath;

		protected readonly IDictionary<IFullPath, IMediaRef> _usedPaths;

		protected IPathNamer _pathNamer;
		protected PathValidator _pathValidator;

		/// <summary>
		/// Filled once by the static constructor with the platform's invalid file-name characters;
		/// only its keys are read, as the set of characters to replace.
		/// </summary>
		protected static readonly Hashtable __invalidChars = new Hashtable();

		static PathAssigner()
		{
			foreach (char invalidChar in Path.GetInvalidFileNameChars())
			{
				__invalidChars.Add(invalidChar, invalidChar);
			}
		}

		/// <summary>
		/// Works out to 253, which keeps room within 256 for the three characters of ".$$" appended
		/// to the path.
		/// </summary>
		protected int _maxPathLengthOnDeviceForCopying = 256 - ".$$".Length;

		protected PathAssigner(IFolderPath mediaRootPath, IFileIdentityDetector fileIdentityDetector)
		{
			this._mediaRootPath = mediaRootPath;
			this._usedPaths = new Dictionary<IFullPath, IMediaRef>();
			this._pathNamer = new PathNamer();
			this._pathValidator = new PathValidator(this._pathNamer, fileIdentityDetector);
		}

		public IFileIdentityDetector FileIdentityDetector
		{
			get { return this._pathValidator.FileIdentityDetector; }
			// Setting this swaps the detector on the shared validator, affecting all later path
			// checks of this assigner.
			set { this._pathValidator.FileIdentityDetector = value; }
		}

		public IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks, IFolderPath preferredParentFolder = null)
		{
			// The short form always passes false for ensurePathWithinCurrentRoot.
			return GetPathOnDevice(mediaItem, avoidDiskChecks, false, preferredParentFolder);
		}

		public abstract IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks, bool ensurePathWithinCurrentRoot, IFolderPath preferredParentFolder);

		/// <summary>
		/// Does nothing by default, so subclasses that don't override it record nothing.
		/// </summary>
		public virtual void SetUsedPath(IMediaItem item, IFullPath existingPath)
		{
		}

		public bool IsPathUsed(IFullPath path)
		{
			return false;
		}
	} 
}
