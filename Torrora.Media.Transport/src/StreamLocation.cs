/*
 * Wraps one file path as a transferable location whose content comes from a StreamBuilder, which
 * either has the file appended at construction, is supplied by the caller, or is left empty for an
 * IFileTransformer to work on in TransformMedia. Every constructor ends in Initialize, which
 * checks the arguments and records the name, file type, builder and optional callbacks.
 * IsIdentical and InjectAlbumArt defer to delegates given at construction, and CancelTransform
 * records a status that TransformMedia reports once the transformer returns. Disposing the
 * location disposes its builder.
 */
using System;
using Torrora.Common.Diagnostics;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.Transport
{
    /// <summary>
    /// Provide a source path with a function capable of creating a 
    /// stream for transportation. Optionally allows other locations to be
    /// injected into the media. This class provides no synchronization 
    /// guarantees.
    /// </summary>
    public class StreamLocation : DisposableBase, IFileLocation
    {
        private string _fileType;
        /// <summary>
        /// Set by Initialize to the path's file name; FriendlyName and LeafName both return it.
        /// </summary>
        private string _friendlyName = null;
        private readonly IFilePath _filePath;
        /// <summary>
        /// Read only by InjectAlbumArt; Initialize rejects a location given without an injection
        /// delegate to go with it.
        /// </summary>
        private ILocation _injectionLocation = null;
        private StreamIdenticalDelegate _areIdentical;
        private StreamInjectionDelegate _performInjection;
        private StreamBuilder _streamBuilder;
        /// <summary>
        /// Written only by CancelTransform and only when a transformer exists, so for a location
        /// without one it stays None.
        /// </summary>
        private MediaTransformingStatus _transformingStatus = MediaTransformingStatus.None;

        /// <summary>
        /// Set only by the transformer constructor; while it is null the file is appended to the
        /// builder directly and IsTransformable is false.
        /// </summary>
        private readonly IFileTransformer _fileTransformer = null;
        public bool IsTransformable { get { return _fileTransformer != null; } }

        /// <summary>
        /// A file to copy as is, with no identity check (Torrora.Media.DataAccess DiskMapCommands, Torrora.Media.Sync import commands).
        /// </summary>
        public StreamLocation(IFilePath path)
            : this(path, (StreamIdenticalDelegate)null)
        {
        }

        /// <summary>
        /// Chains through the three-argument overload with a null transformer, so the file is
        /// appended to the builder.
        /// </summary>
        public StreamLocation(IFilePath path, StreamIdenticalDelegate areIdentical)
            : this(path, areIdentical, null)
        {
        }

        /// <summary>
        /// Content held in a stream builder, written out as the file filePath (Torrora.Media.DataAccess FileAccessCommands).
        /// </summary>
        public StreamLocation(StreamBuilder streamBuilder, string fileType, IFilePath filePath)
            : this(streamBuilder, fileType, filePath, null, null, null)
        {
        }

        /// <summary>A built stream with its identity check (the media sync engine's playlists and change files).</summary>
        public StreamLocation(StreamBuilder streamBuilder, string fileType, IFilePath filePath,
            StreamIdenticalDelegate areIdentical, StreamInjectionDelegate performInjection = null)
            : this(streamBuilder, fileType, filePath, areIdentical, performInjection, null)
        {
        }

        /// <summary>
        /// The builder gets the file appended here and the file type comes from the path's
        /// extension; no transformer can be set through this overload.
        /// </summary>
        public StreamLocation(IFilePath path, StreamIdenticalDelegate areIdentical
            , StreamInjectionDelegate performInjection, ILocation injectionLocation)
        {
            _filePath = path;
            StreamBuilder streamBuilder = new StreamBuilder();
            streamBuilder.AppendFile(path, 12582912);
            Initialize(path, injectionLocation, areIdentical, performInjection, streamBuilder, path.FileExtension);
        }

        /// <summary>
        /// The caller's builder and fileType are used as given, so FileExtension can differ from
        /// filePath's own extension, and the builder is disposed together with this location.
        /// </summary>
        public StreamLocation(StreamBuilder streamBuilder, string fileType, IFilePath filePath,
            StreamIdenticalDelegate areIdentical, StreamInjectionDelegate performInjection, ILocation injectionLocation)
        {
            _filePath = filePath;
            _fileTransformer = null;
            Initialize(filePath, injectionLocation, areIdentical, performInjection, streamBuilder, fileType);
        }

        public StreamLocation(IFilePath path, StreamIdenticalDelegate areIdentical, IFileTransformer fileTransformer)
            : this(path, areIdentical, fileTransformer, null, null)
        {
        }

        public StreamLocation(IFilePath path, StreamIdenticalDelegate areIdentical, IFileTransformer fileTransformer,
            StreamInjectionDelegate performInjection, ILocation injectionLocation)
        {
            _filePath = path;
            _fileTransformer = fileTransformer;

            StreamBuilder streamBuilder = new StreamBuilder();
            // With a transformer the builder starts empty and is handed to the transformer in
            // TransformMedia; without one the file is appended as in the plain-path constructor.
            if (fileTransformer == null)
            {
                streamBuilder.AppendFile(path, 12582912);
            }

            Initialize(path, injectionLocation, areIdentical, performInjection, streamBuilder, path.FileExtension);
        }

        #region IFileLocation, ILocation
        public virtual string FriendlyName
        {
            get { return _friendlyName; }
        }

        public virtual IFilePath FilePath
        {
            get { return _filePath; }
        }

        public virtual IStreamBuilder StreamBuilder
        {
            get { return _streamBuilder; }
        }

        public IFullPath FullPath
        {
            get { return _filePath; }
        }

        public IFolderPath RootFolderPath
        {
            get { return _filePath == null ? null : _filePath.RootFolderPath; }
        }

        public string FileNameWithoutExtension
        {
            // For example a leaf name of song.mp3 gives song.
            get { return LeafName == null ? null : System.IO.Path.GetFileNameWithoutExtension(LeafName); }
        }

        public string LeafName
        {
            get { return _friendlyName; }
        }

        public string FileExtension
        {
            // Returns the type recorded at construction, which the builder-based constructors take
            // from the caller rather than from the path.
            get { return _fileType; }
        }

        public string OriginalPath
        {
            get { return _filePath.OriginalPath; }
        }

        /// <summary>
        /// True only while TransformMedia runs, including for locations with no transformer.
        /// </summary>
        public bool IsTransforming { get; private set; }

        private void Initialize(IFilePath filePath, ILocation injectionLocation, StreamIdenticalDelegate areIdentical
            , StreamInjectionDelegate performInjection, StreamBuilder streamBuilder, string fileType)
        {
            // These checks come before any assignment below, and fileType is only checked for
            // null, so an empty file type passes.
            Validate.ParamNotNullOrEmpty(filePath.FileName, "friendlyName");
            Validate.ParamNotNull(streamBuilder, "streamBuilder");
            Validate.ParamNotNull(fileType, "fileType");
            // The reverse pairing, a delegate with no location, is accepted and simply makes
            // InjectAlbumArt do nothing.
            if (injectionLocation != null && performInjection == null)
            {
                throw new ArgumentOutOfRangeException("performInjection");
            }

            _friendlyName = filePath.FileName;
            _injectionLocation = injectionLocation;
            _areIdentical = areIdentical;
            _performInjection = performInjection;
            _streamBuilder = streamBuilder;
            // The builder carries the same name that FriendlyName and LeafName return.
            streamBuilder.FriendlyName = filePath.FileName;
            _fileType = fileType;
        }

        public virtual bool IsIdentical(ILocation otherLocation)
        {
            // Without a comparison delegate every other location counts as not identical.
            return _areIdentical != null && _areIdentical(this, otherLocation, _fileType);
        }

        public void InjectAlbumArt()
        {
            if (_performInjection != null && _injectionLocation != null)
            {
                _performInjection(this, _injectionLocation);
            }
        }

        public MediaTransformingStatus TransformMedia()
        {
            IsTransforming = true;
            if (_fileTransformer != null)
            {
                // A synchronous call: control returns here only when the transformer finishes or
                // stops after CancelTransform.
                _fileTransformer.Transform(_filePath, _streamBuilder);

                // if the thread was canceled, return the cancel status
                if (_transformingStatus == MediaTransformingStatus.Cancelled || _transformingStatus == MediaTransformingStatus.DeviceRemoved)
                {
                    IsTransforming = false;
                    // For example CancelTransform(DeviceRemoved) during Transform makes this
                    // return DeviceRemoved; the status is never cleared, so later calls on this
                    // location return it again.
                    return _transformingStatus;
                }

                // else return complete
                IsTransforming = false;
                // A recorded status of Complete or None, or no cancel at all, ends here as
                // Complete.
                return MediaTransformingStatus.Complete;
            }

            // else this item is not transformable and we must return the transforming status as is
            IsTransforming = false;
            // For a location without a transformer this is always None, because CancelTransform
            // never records a status for one.
            return _transformingStatus;
        }

        public void CancelTransform(MediaTransformingStatus status)
        {
            if (_fileTransformer != null)
            {
                // The status is stored before the transformer is asked to stop, so TransformMedia
                // already sees it when Transform returns; without a transformer the whole call
                // does nothing.
                _transformingStatus = status;
                _fileTransformer.CancelTransform();
            }
        }
        #endregion

        #region DisposableBase implementation
        protected override void Dispose(bool disposing)
        {
            // Only the explicit dispose path releases the builder, which this location disposes
            // whether it built the builder or was given it.
            if (disposing && _streamBuilder != null)
            {
                _streamBuilder.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
