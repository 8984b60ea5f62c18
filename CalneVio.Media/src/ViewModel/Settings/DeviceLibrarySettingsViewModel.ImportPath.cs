/*
 * Settings view model for one media library on a device. It holds the media source, the parent
 * DeviceSettingsViewModel and a bindable import folder path. It maps the media source to UI
 * automation ids. It exposes two commands: one asks the parent's controller to change the import
 * path for this source, and the other passes the current import path to the shared
 * ShowInExplorerCommand.
 */
using System.Windows.Input;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Commands;
using Torrora.Media;
using Torrora.Common.Filesystem;

namespace CalneVio.Media.ViewModel.Settings
{
    public class DeviceLibrarySettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Null until set from outside. The setter raises PropertyChanged on every assignment.
        /// </summary>
        private IFolderPath _importFolderPath;

        public MediaSource MediaSource { get; private set; }
        public DeviceSettingsViewModel DeviceSettings { get; private set; }

        public IFolderPath ImportFolderPath
        {
            get
            {
                return _importFolderPath;
            }
            set
            {
                _importFolderPath = value;
                OnPropertyChanged("ImportFolderPath");
            }
        }

        public string AutomationId_ImportPath
        {
            get
            {
                // A main source and its SdCard variant share one id; for example, both Music and
                // MusicSdCard give "MusicImportPath". Any other MediaSource value gives null.
                switch (MediaSource)
                {
                    case MediaSource.Video:
                    case MediaSource.VideoSdCard:
                        return "VideoImportPath";

                    case MediaSource.Picture:
                    case MediaSource.PictureSdCard:
                        return "PictureImportPath";

                    case MediaSource.Music:
                    case MediaSource.MusicSdCard:
                        return "MusicImportPath";

                    case MediaSource.Document:
                    case MediaSource.DocumentSdCard:
                        return "DocsImportPath";

                    default:
                        return null;
                }
            }
        }

        public string AutomationId_ChangeImportPath
        {
            get
            {
                // Uses the same grouping as AutomationId_ImportPath with a "Change" prefix, and
                // also returns null for unlisted sources.
                switch (MediaSource)
                {
                    case MediaSource.Video:
                    case MediaSource.VideoSdCard:
                        return "ChangeVideoImportPath";

                    case MediaSource.Picture:
                    case MediaSource.PictureSdCard:
                        return "ChangePictureImportPath";

                    case MediaSource.Music:
                    case MediaSource.MusicSdCard:
                        return "ChangeMusicImportPath";

                    case MediaSource.Document:
                    case MediaSource.DocumentSdCard:
                        return "ChangeDocsImportPath";

                    default:
                        return null;
                }
            }
        }

        public ICommand ChangeImportPathCommand { get; private set; }
        public ICommand ShowInExplorerCommand { get; private set; }

        internal DeviceLibrarySettingsViewModel(DeviceSettingsViewModel deviceSettings, MediaSource mediaSource)
        {
            DeviceSettings = deviceSettings;
            MediaSource = mediaSource;

            // The lambda reads DeviceSettings and MediaSource only when the command executes, so
            // the parent's Controller must exist by then.
            ChangeImportPathCommand = new CommandBase((_) => DeviceSettings.Controller.SetImportPath(MediaSource));
            // _importFolderPath is read at execution time, so the most recently assigned path is
            // passed, or null if none has been set.
            ShowInExplorerCommand = new CommandBase((_) => MediaSyncCommands.ShowInExplorerCommand.Execute(_importFolderPath));
        }
    }
}
