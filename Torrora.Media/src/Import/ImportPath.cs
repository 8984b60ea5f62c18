/*
 * Keeps the import folder for one device and media source, reading it from the device's
 * configuration and falling back to a generated default. A derived class supplies the settings
 * key, the default root and the media source, and must call Initialize from its constructor.
 * Assigning FolderPath replaces the folder watcher, raises ImportPathChanged and saves the new
 * path. The watcher observes the folder's parent, so renaming the folder on disk feeds the new
 * name back through the same setter. A lock serializes these assignments, since watcher events can
 * arrive on a different thread.
 */
using System;
using System.IO;

using Microsoft.Practices.Unity;

using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Configuration;

namespace Torrora.Media.Import
{
    /// <summary>
    /// Abstracts the notion of an import path for various media types stored on various MediaSources (ex: Docs, Videos, Music, etc.).
    /// </summary>
    public abstract class ImportPath : DisposableBase, IImportPath
    {
        /// <summary>
        /// Guards the FolderPath setter, which can be entered both by callers and by the watcher's
        /// Renamed handler.
        /// </summary>
        private readonly object _folderPathLock = new object();

        private IFolderPath _importPath;

        /// <summary>
        /// Watches the parent of the import folder for changes to the folder itself; it stays null
        /// when no folder can be watched.
        /// </summary>
        private FileSystemWatcher _importPathWatcher;

        /// <summary>
        /// The device pin; it identifies the device in the configuration and in ImportPathChanged
        /// events.
        /// </summary>
        private readonly uint _pin;

        private readonly string _friendlyName;

        private readonly IUnityContainer _container;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportPath" /> class.
        /// </summary>
        internal ImportPath(uint pin, string friendlyName, IUnityContainer container)
        {
            _pin = pin;
            _friendlyName = friendlyName;
            _container = container;
        }

        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        protected void Initialize()
        {
            // Must run after the derived constructor because GetImportPath is abstract; it loads
            // the stored path (or creates a default) and assigns it through the setter, which also
            // starts the watcher.
            FolderPath = GetImportPath();
        }
        
        #region IImportPath Members

        /// <summary>
        /// Returns the import path for the media file.
        /// </summary>
        public IFolderPath FolderPath
        {
            get { return _importPath; }

            set
            {
                lock (_folderPathLock)
                {
                    IFolderPath oldPath = _importPath;

                    // The new value is stored before the watcher is set up because
                    // SetupImportPathWatcher reads FolderPath.
                    _importPath = value;

                    bool imageFolderChanged = false;

                    // A null previous path always counts as a change, so the first assignment
                    // always sets up the watcher and raises the event; assigning an equal path
                    // does nothing and nothing is saved.
                    if (oldPath == null || !oldPath.Equals(_importPath))
                    {
                        try
                        {
                            SetupImportPathWatcher();

                            // The event is raised before the path is saved; a handler that throws
                            // IOException or InvalidOperationException lands in the catch blocks
                            // below, which puts the old path back and skips the save.
                            this.Raise(ImportPathChanged, new ImportPathChangedEventArgs(oldPath, _importPath, GetMediaSource(), _pin));
                            
                            imageFolderChanged = true;
                        }
                        catch (IOException e)
                        {
                            LogManager.FENRETOLogger.WriteToLog(
                                LogConstants.LOG_ID_GENERAL_ERROR,
                                "Unable to set import path: ",
                                _importPath.ToString(),
                                e.Message);

                            // Only the field is put back; the event is not raised again for the
                            // restore.
                            _importPath = oldPath;
                        }
                        catch (InvalidOperationException e)
                        {
                            LogManager.FENRETOLogger.WriteToLog(
                                LogConstants.LOG_ID_GENERAL_ERROR,
                                "Unable to set import path: ",
                                _importPath.ToString(),
                                e.Message);

                            _importPath = oldPath;
                        }
                    }

                    // Persist setting?
                    if (imageFolderChanged)
                    {
                        // Saves through the derived class's override so the path goes under that
                        // class's settings key.
                        SetImportPath(value);
                    }
                }
            }
        }

        /// <summary>
        /// True when the last GetImportPath(section) call found no stored path and fell back to the
        /// default.
        /// </summary>
        public Boolean IsNewImportPath { get; private set; }

        /// <summary>
        /// Applies a new friendly name to the import path.
        /// </summary>
        /// <param name="friendlyName">Name of the friendly.</param>
        public void ApplyNewFriendlyName(string friendlyName)
        {
            // With no current path, a default folder is built from the new name.
            if (FolderPath == null)
            {
                this.FolderPath = GetDefaultImportPath(friendlyName);
                return;
            }

            IFolderPath actualFolderPath = this.FolderPath;
            // Names are compared ignoring case, so renaming "Phone" to "PHONE" keeps the current
            // folder.
            if (friendlyName.Equals(actualFolderPath.FolderName, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            // The folder is renamed in place: with current path C:\Media\OldPhone and name
            // "NewPhone", the new path is C:\Media\NewPhone.
            this.FolderPath = actualFolderPath.Parent.CombineFolder(friendlyName);
        }

        /// <summary>
        /// Returns the default import path that should be used.
        /// </summary>
        /// <param name="deviceFriendlyName">Name of the friendly.</param>
        /// <returns></returns>
        public IFolderPath GetDefaultImportPath(string deviceFriendlyName)
        {
            IFolderPath defaultPath = null;

            try
            {
                defaultPath = GetDefaultImportPathRoot();

                if (!String.IsNullOrEmpty(deviceFriendlyName))
                {
                    // For example, root My Documents and name "Phone" gives My Documents\Phone.
                    defaultPath = defaultPath.Combine(deviceFriendlyName);
                }

                // ValidatePath also creates the folder, so a successful check leaves the folder on
                // disk.
                if (!ValidatePath(defaultPath))
                {
                    // Fallback root is a folder in the temp directory named after the media
                    // source.
                    defaultPath = GetAlternateDefaultImportPathRoot();

                    if (!String.IsNullOrEmpty(deviceFriendlyName))
                    {
                        defaultPath = defaultPath.Combine(deviceFriendlyName);
                    }

                    if (!ValidatePath(defaultPath))
                    {
                        // Null means neither candidate could be created; callers such as
                        // ApplyNewFriendlyName then assign null.
                        defaultPath = null;
                    }
                }
            }
            catch (Exception e)
            {
                // After an exception the method returns whatever defaultPath held when it was
                // thrown, which may not have been checked yet.
                LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_GENERAL_ERROR,
                    "Unexpected error while trying to load the default import path: ",
                    e.Message);
            }

            return defaultPath;
        }
        #endregion

        /// <summary>
        /// Returns true only if the folder exists or could be created; every failure is logged and
        /// turns into false rather than an exception.
        /// </summary>
        private static Boolean ValidatePath(IFolderPath importPath)
        {
            if (importPath == null)
            {
                return false;
            }

            Boolean pathValid = false;

            try
            {
                importPath.EnsureExists(FileInfoRefreshPolicy.Always);
                pathValid = true;
            }
            catch (DirectoryNotFoundException)
            {
                LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_FULLPATH_CREATE_ENSURED_FOLDER,
                    "Could not create a default import folder path in this location, likely due to the user not having rights to read the root of the path: ",
                    importPath.OriginalPath);
            }
            catch (UnauthorizedAccessException)
            {
                LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_GENERAL_ERROR,
                    "Could not create a default import folder path in this location, likely due to the user not having authorized access to the path: ",
                    importPath.OriginalPath);
            }
            catch (Exception)
            {
                LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_GENERAL_ERROR,
                    "Default import folder path create failed: ",
                    importPath.OriginalPath);
            }

            return pathValid;
        }

        private IFolderPath GetAlternateDefaultImportPathRoot()
        {
            // For example, MediaSource.DocsDevice gives the temp path combined with "DocsDevice".
            IFolderPath defaultPath = new FolderPath(Path.Combine(Path.GetTempPath(), GetMediaSource().ToString()));
            
            return defaultPath;
        }
        
        public event EventHandler<ImportPathChangedEventArgs> ImportPathChanged;

        public Boolean IsDefaultImportPath(string friendlyName)
        {
            // Reading the stored path has side effects: with no stored setting it sets
            // IsNewImportPath, creates the default folder and saves it.
            IFolderPath importPath = GetImportPath();

            if (importPath == null)
            {
                return false;
            }

            return importPath.Equals(GetDefaultImportPath(friendlyName));
        }
        
        protected abstract IFolderPath GetDefaultImportPathRoot();

        protected abstract void SetImportPath(IFolderPath folderPath);

        protected abstract IFolderPath GetImportPath();

        protected IFolderPath GetImportPath(String deviceSettingSection)
        {
            // The setting lives in the "Media" section under the device pin and the given name,
            // and defaults to an empty string.
            string userDefiniedImportPath = SimpleConfiguration.GetDeviceSetting<string>(_container, "Media", this._pin.ToString(), deviceSettingSection, String.Empty);
            IsNewImportPath = String.IsNullOrEmpty(userDefiniedImportPath);

            // An empty setting selects the default path for the friendly name; any stored text is
            // used as is, without checking that it exists.
            var folderPath = IsNewImportPath ? GetDefaultImportPath(this._friendlyName) : new FolderPath(userDefiniedImportPath);

            //Commit new import path setting
            if (IsNewImportPath && folderPath != null)
            {
                // The generated default is saved at once so the next load reads the same path
                // instead of generating it again.
                this.SetImportPath(folderPath);
            }

            return folderPath;
        }

        protected void SetImportPath(IFolderPath folderPath, String deviceSettingSection)
        {
            // A null path is ignored, so an empty value is never written over a stored one.
            if (folderPath == null)
            {
                return;
            }

            SimpleConfiguration.CommitDeviceSetting(_container, "Media", _pin.ToString(), deviceSettingSection, folderPath.OriginalPath);
            // The setting is committed and then the configuration is written out.
            SimpleConfiguration.SaveConfiguration(_container);
        }

        protected abstract MediaSource GetMediaSource();

        private void SetupImportPathWatcher()
        {
            // Any earlier watcher is unhooked and disposed first so events for the old folder stop
            // reaching this instance.
            this.DisposeImportPathWatcher();

            IFolderPath importPath = this.FolderPath;

            // The root of a non-fixed volume is not watched, and neither is a null path, because
            // the watcher is created on the folder's parent.
            if (importPath == null || (!importPath.Volume.IsFixed() && importPath.IsRoot))
            {
                _importPathWatcher = null;
                return;
            }

            try
            {
                // The watcher is on the parent and filtered to the folder's name, non-recursive,
                // so it reports the import folder itself being deleted or renamed, not changes to
                // its contents.
                _importPathWatcher = importPath.Parent.WatchFolder(false, importPath.FolderName);

                _importPathWatcher.EnableRaisingEvents = true;
                _importPathWatcher.IncludeSubdirectories = false;
                _importPathWatcher.Deleted += this.OnImportFolderDeleted;
                _importPathWatcher.Renamed += this.OnImportFolderRenamed;
            }
            catch (ArgumentException)
            {
            }
        }

        private void OnImportFolderDeleted(object sender, FileSystemEventArgs e)
        {
        }

        private void OnImportFolderRenamed(object sender, FileSystemEventArgs e)
        {
            // For a rename, FullPath is the folder's new path; assigning it rebuilds the watcher,
            // raises ImportPathChanged and saves the new path under the lock.
            this.FolderPath = new FolderPath(e.FullPath);
        }

        private void DisposeImportPathWatcher()
        {
            // A local copy is used so the same watcher instance is unhooked and disposed.
            FileSystemWatcher fileSystemWatcher = _importPathWatcher;

            if (fileSystemWatcher != null)
            {
                fileSystemWatcher.Deleted -= this.OnImportFolderDeleted;
                fileSystemWatcher.Renamed -= this.OnImportFolderRenamed;
                fileSystemWatcher.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The watcher is released only on an explicit Dispose, not during finalization.
            if (disposing)
            {
                this.DisposeImportPathWatcher();
            }

            base.Dispose(disposing);
        }
    }
}
