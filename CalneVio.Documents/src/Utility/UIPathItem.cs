using System;
using System.IO;
using Torrora.Common.Filesystem;
using CalneVio.Common.Converters;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Resources;
using Torrora.Media.Device;

namespace CalneVio.Documents.Utility
{
    /// <summary>
    /// A helper container which we use to pass dependent properties over
    /// to columns;  Inheriting from ViewModelBase allows us to wire columns to
    /// a full pathitem.  This needs the ability to notify observers when properties
    /// are changed internally so we can't use a wrapper object (service accessed property
    /// limitations prevent me from wiring objects to columns).
    /// 
    /// </summary>
    public class UIPathItem : ViewModelBase
    {
        private delegate long GetSize();
        private delegate bool IsFileEncrypted();

        private bool _isCut;
        private readonly GetSize _getSizeDelegate;
        private readonly IsFileEncrypted _isEncryptedDelegate;
        private bool _canChangeName;
        private bool _isInNameChangeMode;
        private FileAttributes? _fileAttributes;
        private long? _size;
        private bool? _isEncrypted;
        private string _fileTypeDescription;
        private readonly FullPathToFileTypeConverter _fullPathToFileTypeConverter = new FullPathToFileTypeConverter();

        public UIPathItem(IFilePath filePath) : this((IFullPath)filePath)
        {
            Name                  = filePath.FileName;
            PathTypeSortDescription = UIPathType.File;
            CanChangeName         = true;
            
            _getSizeDelegate = () =>
            {
                // The size is read from the device once and cached; if the read fails, the value
                // left in size is cached anyway.
                if (!_size.HasValue) 
                {
                    long size;
                    filePath.TryGetFileSizeInBytes(Torrora.Common.Filesystem.FileInfoRefreshPolicy.Reload, out size);
                    _size = size;
                }
                return _size.Value;
            };

            _isEncryptedDelegate = () =>
            {
                try
                {
                    if (filePath.PathType == PathType.TorroraGallaViaPath)
                    {
                        if (!_isEncrypted.HasValue)
                        {
                            _isEncrypted = filePath.IsEncrypted();
                        }
                        return _isEncrypted.Value;
                    }

                    // Paths off the device are never treated as encrypted.
                    _isEncrypted = false;
                    return _isEncrypted.Value;
                }
                    // Access may be denied to files that haven't been backed up.  We catch the  
                    // exception and just return the default value of false on error                            
                catch (IOException) { };
                    // If any other types of exceptions crop up, we'll let them go upstream as other
                    // places in the code may need to act on how access was denied

                return false;
            };
        }

        public UIPathItem(IFolderPath folderPath) : this((IFullPath)folderPath)
        {
            Name                  = folderPath.FolderName;
            PathTypeSortDescription = UIPathType.Folder;
            CanChangeName         = true;
            // Folders always report size 0 and not encrypted.
            _getSizeDelegate      = () => 0; 
            _isEncryptedDelegate  = () => false;
        }

        private UIPathItem(IFullPath fullPath)
        {
            FullPath = fullPath;
        }
        
        public UIPathItem(IGallaViaDriveInfo drive)
        {
            var fullPath = drive.RootFolderPathForMedia;
            // Drive roots are named by internal or external status rather than by folder name.
            Name                  = drive.Internal ? Language.InternalDrive : Language.ExternalDrive;
            PathTypeSortDescription = drive.Internal ? UIPathType.Internal : UIPathType.External;
            
            _getSizeDelegate = () => 0;
            _isEncryptedDelegate  = () => false;

            FullPath              = fullPath;
            // Must follow the PathTypeSortDescription assignment, since the setter checks it;
            // drive roots can never be renamed.
            CanChangeName         = false;
        }

        /// <summary>
        /// Method that allows us to get all the members computed quickly so that sorting
        /// works.  Normally this wouldn't be needed but we aren't getting the PathAttributes value
        /// normally and so Filter calls are bad because we can't beat the WPF threads to get stuff done
        /// </summary>
        public void PreInitialize()
        {
            // Filling the caches up front lets sorting read them without reaching the device on
            // the UI thread.
            _fileAttributes = FullPath.GetPathAttributes();
            _isEncryptedDelegate();
            _getSizeDelegate();
        }

        public IFullPath FullPath { get; private set; }
        
        public UIPathType PathTypeSortDescription { get; private set; }

        public FileAttributes FileAttributes
        {
            get 
            {
                if (_fileAttributes == null)
                {
                    _fileAttributes = FullPath.GetPathAttributes();
                }
                return _fileAttributes.Value;
            }
        }

        public bool CanChangeName
        {
            get { return _canChangeName; }
            set
            {
                // Renaming is only allowed for files and folders; any other type forces false
                // whatever the value passed.
                _canChangeName = PathTypeSortDescription == UIPathType.File || PathTypeSortDescription == UIPathType.Folder ? value : false;
                OnPropertyChanged("CanChangeName");
            }
        }
        public bool IsInNameChangeMode
        {
            get { return _isInNameChangeMode; }
            set
            {
                // Name-change mode cannot be entered when renaming is not allowed.
                _isInNameChangeMode = CanChangeName ? value : false;
                OnPropertyChanged("IsInNameChangeMode");
            }
        }
        public string Name { get; set; }
        public string FileTypeDescription
        {
            get
            {
                if (_fileTypeDescription == null)
                {
                    // Due to the way the file extension is stored by the framework, when the
                    // item is in a Rename state, the existing FileTypeDescription check fails
                    // so we override that behavior and will do any string checks on the OriginalPath
                    _fileTypeDescription = (string)_fullPathToFileTypeConverter.Convert(FullPath, null, null, System.Threading.Thread.CurrentThread.CurrentUICulture);
                }

                return _fileTypeDescription;
            }
        }
        public long Size
        {
            get
            {
                return _getSizeDelegate();
            }
        }

        public DateTime DateModified
        {
            get { return FullPath.FileSystemInfo.LastWriteTime; }
        }

        public bool IsEncrypted
        {
            get
            {
                return _isEncryptedDelegate();
            }
        }
        public string EncryptedState
        {
            get
            {
                return IsEncrypted ? Language.___Encrypted : Language.___NotEncrypted;
            }
        }
        /// <summary>The icon view's thumbnail: nothing in Documents loads one, so the blank thumbnail shows.</summary>
        public bool IsThumbNailLoaded { get; set; }
        public string ThumbFilePath { get; set; }
        public bool IsCut
        {
            get
            {
                return _isCut;
            }
            set
            {
                _isCut = value;
                OnPropertyChanged("IsCut");
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as UIPathItem;
            // Equality and hashing use FullPath only, so items with different display names but
            // the same path are equal.
            return other != null && other.FullPath.Equals(FullPath);
        }

        public override int GetHashCode()
        {
            return FullPath.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }   
}
