/*
 * Picks the destination path for a file being mapped onto a device. It either reuses an earlier
 * destination, accepts the desired path, or asks the path namer for a numbered free variant. It
 * holds the namer and a replaceable identity detector, and it decides paths without creating any
 * files.
 */
using System; 
using System.Collections.Generic;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;


namespace Torrora.Media.Device
{
    public class PathValidator
    {
        private IFileIdentityDetector _fileIdentityDetector;
        private readonly IPathNamer _pathNamer;
        protected int _maxPathLengthOnDeviceForCopying = 256 - ".$$".Length;

        public PathValidator(IPathNamer pathNamer, IFileIdentityDetector fileIdentityDetector)
        {
            _fileIdentityDetector = fileIdentityDetector;
            _pathNamer = pathNamer;
        }

        public IFileIdentityDetector FileIdentityDetector
        {
            get { return _fileIdentityDetector; }
            set { _fileIdentityDetector = value; }
        }

        /// <summary>
        /// As the import assigners use it: collisions with the same file allowed, disk checked, no
        /// paths held back.
        /// </summary>
        public IFilePath FindValidPath(IFilePath fileLocationBeingMapped, IFilePath desiredFilePath, IFilePath existingPathOnDestination)
        {
            return FindValidPath(fileLocationBeingMapped, desiredFilePath, existingPathOnDestination, true, false, ReadOnlyList<IFullPath>.Empty);
        }

        public IFilePath FindValidPath(IFilePath fileLocationBeingMapped, IFilePath desiredFilePath, IFilePath existingPathOnDestination, bool allowCollisions, bool avoidDiskChecks, IEnumerable<IFullPath> unavailablePaths)
        {
            // A desired path of 253 characters or more is logged and rejected with
            // InvalidOperationException before any other check.
            if (desiredFilePath.OriginalPath.Length >= _maxPathLengthOnDeviceForCopying)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, string.Format("Invalid File Path - path too long: {0}", desiredFilePath.OriginalPath));
                throw new InvalidOperationException();
            }
            IFilePath path;
            // Checks run in priority order. A reusable earlier path wins first. Next,
            // avoidDiskChecks takes the desired path as is. Then an identical file already at the
            // desired path is accepted when collisions are allowed. Otherwise a numbered variant
            // is generated.
            if (IsPathReusable(existingPathOnDestination, desiredFilePath))
            {
                path = existingPathOnDestination;
            }
            else if (avoidDiskChecks)
            {
                path = desiredFilePath;
            }
            else if (allowCollisions && _fileIdentityDetector.AreTheSame(fileLocationBeingMapped, desiredFilePath))
            {
                path = desiredFilePath;
            }
            else
            {
                path = _pathNamer.GenerateName(desiredFilePath, unavailablePaths) as IFilePath;
            }
            // The as-cast yields null when the namer returns something other than a file path;
            // null is returned without validation.
            if (path != null)
            {
                Validate.AssertIsTrue<System.ArgumentException>(path.ValidatePath() == PathValidationResult.Valid);
            }
            
            return path;
        }

        private bool IsPathReusable(IFilePath previousPath, IFilePath desiredFilePath)
        {
            // The earlier path is reusable when it is gone from disk, or when it still exists and
            // is the desired path or a numbered rename of it in the same folder.
            return (previousPath != null && previousPath.Exists && _pathNamer.IsPathRenamedFrom(previousPath, desiredFilePath)) || (previousPath != null && !previousPath.Exists);
        }
    }
}
