/*
 * Keeps four import-folder data accessors, one each for music, pictures, video and documents, all
 * built by one factory in the constructor. Setting up a device, or changing the current import
 * folder, updates the matching accessor and then raises ImportPathChanged with the old and new
 * paths, the media source and the device number. Lookups scan the known import folders of the
 * accessor matching a device media source. Commit runs on all four accessors only from
 * Dispose(true), so the helper must be disposed for the accessors to be committed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Import;

namespace Torrora.Media.Sync.SyncNodes
{
    public class ImportFolderInfoHelper : DisposableBase
    {
        /// <summary>
        /// Raised after every accessor update; PreviousImportFolder is null when the change comes
        /// from InitializeForDevice.
        /// </summary>
        public event EventHandler<ImportPathChangedEventArgs> ImportPathChanged;

        private readonly ImportFolderDataAccess _musicImportFolderDataAccess;
        private readonly ImportFolderDataAccess _pictureImportFolderDataAccess;
        private readonly ImportFolderDataAccess _videoImportFolderDataAccess;
        private readonly ImportFolderDataAccess _docsImportFolderDataAccess;

        /// <summary>
        /// All four accessors come from one factory that shares a single AccessorFilePaths
        /// instance.
        /// </summary>
        internal ImportFolderInfoHelper()
        {
            var albumFolderPath = new AccessorFilePaths();
            var importFolderDataAccessFactory = new AccessorFactoryImportFolders(albumFolderPath);
            _musicImportFolderDataAccess = importFolderDataAccessFactory.GetMusicImportFolderDataAccess();
            _pictureImportFolderDataAccess = importFolderDataAccessFactory.GetPictureImportFolderDataAccess();
            _videoImportFolderDataAccess = importFolderDataAccessFactory.GetVideoImportFolderDataAccess();
            _docsImportFolderDataAccess = importFolderDataAccessFactory.GetDocsImportFolderDataAccess();
        }

        /// <summary>
        /// Raises four events, in the order music, pictures, video, documents, each with a null
        /// previous folder, because the device has no earlier import folder recorded here.
        /// </summary>
        internal void InitializeForDevice(ImportPaths importPaths, uint deviceId)
        {
            InitializeImportFolderForDevice(_musicImportFolderDataAccess, MediaSource.Music, importPaths.MusicImportPath.FolderPath, deviceId);
            InitializeImportFolderForDevice(_pictureImportFolderDataAccess, MediaSource.Pictures, importPaths.PictureImportPath.FolderPath, deviceId);
            InitializeImportFolderForDevice(_videoImportFolderDataAccess, MediaSource.Video, importPaths.VideoImportPath.FolderPath, deviceId);
            InitializeImportFolderForDevice(_docsImportFolderDataAccess, MediaSource.Documents, importPaths.DocsImportPath.FolderPath, deviceId);
        }
        
        private void InitializeImportFolderForDevice(ImportFolderDataAccess dataAccess, MediaSource mediaSource, IFolderPath importFolderPath, uint deviceId)
        {
            // The accessor is updated before the event is raised, so listeners are told only after
            // the new path has been handed to the accessor.
            dataAccess.Update(null, importFolderPath, deviceId);
            RaiseImportPathChanged(null, importFolderPath, mediaSource, deviceId);
        }

        /// <summary>
        /// True when any known folder for the source matches folderPath by Equals; a source with no
        /// accessor mapping gives false.
        /// </summary>
        public bool GetIsImportFolder(MediaSource mediaSource, IFolderPath folderPath)
        {
            ImportFolderDescription importFolderDescription = GetImportFolderDescription(mediaSource, folderPath);
            return importFolderDescription != null;
        }

        /// <summary>
        /// Needs both a match and the kind Current; if the path is known several times, only the
        /// first match is checked.
        /// </summary>
        public bool GetIsCurrentImportFolder(MediaSource mediaSource, IFolderPath folderPath)
        {
            ImportFolderDescription importFolderDescription = GetImportFolderDescription(mediaSource, folderPath);

            return ((importFolderDescription != null) && (importFolderDescription.ImportFolderKind == ImportFolderType.Current));
        }

        /// <summary>
        /// DateTime.MinValue stands for "not a known import folder", so callers should test for it
        /// before using the date.
        /// </summary>
        public DateTime GetArchiveDateForImportFolder(MediaSource mediaSource, IFolderPath folderPath)
        {
            ImportFolderDescription importFolderDescription = GetImportFolderDescription(mediaSource, folderPath);
            if (importFolderDescription == null)
            {
                return DateTime.MinValue;
            }

            return importFolderDescription.ArchiveDate;
        }
        
        /// <summary>
        /// Any value other than Music, Pictures, Video or Documents matches no case, and the call
        /// then neither updates nor raises anything.
        /// </summary>
        internal void ChangeCurrentImportFolder(MediaSource mediaSource, uint devicePin, IFolderPath previousImportFolder, IFolderPath newImportFolder)
        {
            switch(mediaSource)
            {
                case MediaSource.Music:
                    ChangeCurrentImportFolder(_musicImportFolderDataAccess, mediaSource, devicePin, previousImportFolder, newImportFolder);
                    break;
                case MediaSource.Pictures:
                    ChangeCurrentImportFolder(_pictureImportFolderDataAccess, mediaSource, devicePin, previousImportFolder, newImportFolder);
                    break;
                case MediaSource.Video:
                    ChangeCurrentImportFolder(_videoImportFolderDataAccess, mediaSource, devicePin, previousImportFolder, newImportFolder);
                    break;
                case MediaSource.Documents:
                    ChangeCurrentImportFolder(_docsImportFolderDataAccess, mediaSource, devicePin, previousImportFolder, newImportFolder);
                    break;
            }
        }

        /// <summary>
        /// Only DeviceMusic, DevicePictures, DeviceVideo and DeviceDocuments select an accessor;
        /// every other value, Music and the other plain sources included, returns null.
        /// </summary>
        private ImportFolderDescription GetImportFolderDescription(MediaSource mediaSource, IFolderPath folderPath)
        {
            switch (mediaSource)
            {
                case MediaSource.DeviceMusic:
                    IList<ImportFolderDescription> musicImportFolders = _musicImportFolderDataAccess.GetKnownImportFolders();
                    // Each call fetches the list again, and FirstOrDefault returns the first
                    // folder whose FolderPath equals the argument, or null if none does.
                    return musicImportFolders.Where(i => i.FolderPath.Equals(folderPath)).FirstOrDefault();
                case MediaSource.DevicePictures:
                    IList<ImportFolderDescription> pictureImportFolders = _pictureImportFolderDataAccess.GetKnownImportFolders();
                    return pictureImportFolders.Where(i => i.FolderPath.Equals(folderPath)).FirstOrDefault();
                case MediaSource.DeviceVideo:
                    IList<ImportFolderDescription> videoImportFolders = _videoImportFolderDataAccess.GetKnownImportFolders();
                    return videoImportFolders.Where(i => i.FolderPath.Equals(folderPath)).FirstOrDefault();
                case MediaSource.DeviceDocuments:
                    IList<ImportFolderDescription> docsImportFolders = _docsImportFolderDataAccess.GetKnownImportFolders();
                    return docsImportFolders.Where(i => i.FolderPath.Equals(folderPath)).FirstOrDefault();
                default: return null;
            }
        }

        /// <summary>
        /// Same update-then-raise order as device setup, but with the real previous folder passed
        /// to both the accessor and the event.
        /// </summary>
        private void ChangeCurrentImportFolder(ImportFolderDataAccess dataAccess, MediaSource mediaSource, uint devicePin, IFolderPath previousImportFolder, IFolderPath newImportFolder)
        {
            dataAccess.Update(previousImportFolder, newImportFolder, devicePin);
            RaiseImportPathChanged(previousImportFolder, newImportFolder, mediaSource, devicePin);
        }

        private void RaiseImportPathChanged(IFolderPath previousImportFolder, IFolderPath newImportFolder, MediaSource mediaSource, uint devicePin)
        {
            ImportPathChangedEventArgs importPathChangedEventArgs = new ImportPathChangedEventArgs(previousImportFolder, newImportFolder, mediaSource, devicePin);
            Eventer.Raise(this, ImportPathChanged, importPathChangedEventArgs);
        }

        /// <summary>
        /// Reached only from Dispose, so pending updates on all four accessors are committed
        /// together.
        /// </summary>
        private void Commit()
        {
            _musicImportFolderDataAccess.Commit();
            _pictureImportFolderDataAccess.Commit();
            _videoImportFolderDataAccess.Commit();
            _docsImportFolderDataAccess.Commit();
        }

        #region DisposableBase
        protected override void Dispose(bool disposing)
        {
            // Commit runs only on an explicit Dispose, not on the finalizer path; the base Dispose
            // runs in both cases.
            if (disposing)
            {
                Commit();
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
