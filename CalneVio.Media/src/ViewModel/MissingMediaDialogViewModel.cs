namespace CalneVio.Media.ViewModel
{
    using System.Collections.Generic;
    using System.Windows;
    
    using Common.Resources;
    using Common.ViewModel;
    using Common.ViewModel.Internal;
    using Torrora.Common.Filesystem;
    using Torrora.Media.Sync.SyncNodes;

    /// <summary>
    /// Warning dialog with an OK button that lists the missing volumes and the media types whose
    /// import folders are on them.
    /// </summary>
    public class MissingMediaDialogViewModel : MessageBoxViewModel
    {
        
        private HashSet<IFileVolume> _missingVolumes;

        /// <summary>
        /// This is a collection of Media types whose import paths are associated with a Missing Volume.
        /// The key to this internal Set is the localized string of the IPath property (eg "Pictures")
        /// </summary>
        private HashSet<string> _missingImportPaths;
        
        internal MissingMediaDialogViewModel(HashSet<IFileVolume> missingVolumes, IDeviceNode deviceNode)
            : base(MessageBoxType.Warning, MessageBoxButton.OK, (sender, result) => { }, "MissingMedia")
        {
            // The set is copied, so later changes to the caller's set are not reflected here.
            _missingVolumes = new HashSet<IFileVolume>(missingVolumes);
            _missingImportPaths = new HashSet<string>();
            Initialize(deviceNode);
        }
        
        private void Initialize(IDeviceNode deviceNode)
        {
            HeaderText = Language.___NotifyMissingVolumesHeader;
            var importPaths = deviceNode.ImportPaths;
            // A volume can match several import paths, and the set stores each media name once.
            // Music import paths are not checked here.
            foreach (var volume in MissingVolumes)
            {
                // The cast assumes each FolderPath is an IFullPath and throws InvalidCastException
                // if it is not.
                if (volume.Equals(((IFullPath)importPaths.PictureImportPath.FolderPath).Volume))
                {
                    _missingImportPaths.Add(Language.___Pictures);
                }

                if (volume.Equals(((IFullPath)importPaths.VideoImportPath.FolderPath).Volume))
                {
                    _missingImportPaths.Add(Language.___Videos);
                }

                if (volume.Equals(((IFullPath)importPaths.DocsImportPath.FolderPath).Volume))
                {
                    _missingImportPaths.Add(Language.___Documents);
                }
            }
        }
        
        /// <summary>
        /// Aborting only raises the finished event; it does not produce a result.
        /// </summary>
        public override void Abort()
        {
            RaiseOnFinishedEvent();
        }
        
        public HashSet<IFileVolume> MissingVolumes
        {
            get { return _missingVolumes; }
        }

        /// <summary>
        /// This is a collection of Media types whose import paths are associated with a Missing Volume.
        /// The key to this internal Set is the localized string of the IPath property (eg "Pictures")
        /// </summary>
        public HashSet<string> MissingImportPaths
        {
            get { return _missingImportPaths; }
        }
    }
}
