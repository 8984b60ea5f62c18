using System;
using System.IO;
using System.Windows.Input;
using System.Xml.Serialization;
using CalneVio.Common.ViewModel;
using CalneVio.Common.ViewModel.Helpers;
using Torrora.Common.Datatypes.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Serialization;
using Torrora.Common.Collections;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Utilities;
using CalneVio.Common.Configuration;
using CalneVio.Common.Utilities;
using CalneVio.Services.Interfaces;
using CalneVio.Common.Resources;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Torrora.Media.Transport;
using Torrora.Media;
using Torrora.Media.CommandRunner;
using DataTransportStatus = Torrora.Media.Transport.DataTransportStatus;
using JetBrains.Annotations;
using CalneVio.Common;

namespace CalneVio.Media.ViewModel
{
    /// <summary>
    /// View model for A FilesNotTransferred
    /// </summary>
	public class FilesNotTransferredViewModel : ViewModelBase
	{
        #region Fields

        private bool _expandContent;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the link to expand/collapse the messages
        /// </summary>
        public LinkViewModel Link { get; private set; }

        /// <summary>
        /// Gets the observable collection of reasons
        /// </summary>
	    public ObservableCollection<ReasonViewModel> FileNotTransferredReasons { get; private set; }
         
         #endregion

        #region Constructors

        /// <summary>
        /// An instance of FilesNotTransferredViewModel
        /// </summary>
        /// <param name="syncResult"></param>
	    public FilesNotTransferredViewModel([NotNull]SyncResult syncResult)
        {
            // Must exist before the loop below, since the grouping helpers add new reason groups
            // to it.
            FileNotTransferredReasons = new ObservableCollection<ReasonViewModel>();
            // Starts collapsed; AddLink supplies the toggle that expands it.
            ExpandContent = false;

            // Key: reason string; Value: reason model associated with the key
            IDictionary<string, ReasonViewModel> fileNotTransferredReasonViewModels =
                new Dictionary<string, ReasonViewModel>();

            // Sort out the FilesNotTransferred into the right category.
            foreach (FileNotTransferred fileNotTransferred in syncResult.FilesNotTransferred)
            {
                // Each entry is either an unsupported-media file or a sync-error file; any other
                // type fails the assertion below.
                var unTransferredFile = fileNotTransferred as UnTransferredFile;
                if (unTransferredFile != null)
                {
                    AddUnsupported(fileNotTransferredReasonViewModels, unTransferredFile);
                }
                else
                {
                    // A third subtype throws InvalidOperationException here rather than being
                    // silently dropped.
                    Validate.AssertIsTrue<InvalidOperationException>(fileNotTransferred is SyncErrorFile);
                    var syncErrorFile = fileNotTransferred as SyncErrorFile;

                    if (syncErrorFile != null)
                    {
                        AddSyncError(fileNotTransferredReasonViewModels, syncErrorFile);
                    }
                }
                
            }
        }

        /// <summary>
        /// Add the Sync Error File given to the list the list of FNTs
        /// </summary>
        /// <param name="fileNotTransferredReasonViewModels"></param>
        /// <param name="syncErrorFile"></param>
        private void AddSyncError(IDictionary<string, ReasonViewModel> fileNotTransferredReasonViewModels, SyncErrorFile syncErrorFile)
        {
            // Transport statuses not listed fall into a generic error message, so new statuses
            // still appear under one group.
            string statusMessage;
            switch (syncErrorFile.SyncErrorReason)
            {
                case DataTransportStatus.StatusMessage.AccessDenied:
                    statusMessage = Language.___AccessDenied;
                    break;
                case DataTransportStatus.StatusMessage.FileInUse:
                    statusMessage = Language.___FileInUse;
                    break;
                case DataTransportStatus.StatusMessage.FileMissing:
                    statusMessage = Language.___FileMissing;
                    break;
                case DataTransportStatus.StatusMessage.PathExceedsMaxLength:
                    statusMessage = Language.___PathExceedsMaxLength;
                    break;
                case DataTransportStatus.StatusMessage.SourceUnavailable:
                    statusMessage = Language.___SourceUnavailable;
                    break;
                case DataTransportStatus.StatusMessage.TransformError:
                    statusMessage = Language.___TransformError;
                    break;
                case DataTransportStatus.StatusMessage.MoveFailed:
                    statusMessage = Language.___MoveFailed;
                    break;
                default:
                    statusMessage = Language.___UnspecifiedError;
                    break;
            }

            AddFileNotTransferredToReasonViewModel(syncErrorFile, fileNotTransferredReasonViewModels, statusMessage);
        }

        /// <summary>
        /// Add the Unsupported file to the list of FNTs
        /// </summary>
        /// <param name="fileNotTransferredReasonViewModels"></param>
        /// <param name="unTransferredFile"></param>
        private void AddUnsupported(IDictionary<string, ReasonViewModel> fileNotTransferredReasonViewModels, UnTransferredFile unTransferredFile)
        {
            // Several media statuses share one message and therefore one group: the three
            // unsupported kinds and OriginalImportItemNotFound all show as unsupported file type.
            string statusMessage;
            switch (unTransferredFile.UntransferredReason)
            {
                case MediaItemStatus.Protected:
                    statusMessage = Language.___FNT_Protected;
                    break;
                case MediaItemStatus.OutOfSpace:
                    statusMessage = Language.___FNT_OutOfSpace;
                    break;
                case MediaItemStatus.UnsupportedCodec:
                case MediaItemStatus.UnsupportedFormat:
                case MediaItemStatus.InvalidMediaFile:
                    statusMessage = Language.___FNT_UnsupportedFileType;
                    break;
                case MediaItemStatus.OriginalImportItemNotFound:
                    statusMessage = Language.___FNT_UnsupportedFileType;
                    break;
                case MediaItemStatus.NotFound:
                    statusMessage = Language.___FNT_FileNotFound;
                    break;
                case MediaItemStatus.OriginalImportItemInCloud:
                    statusMessage = Language.___FNT_InCloudLabel;
                    break;
                case MediaItemStatus.NetworkNotFound:
                    statusMessage = Language.___FNT_NetworkFileNotFound;
                    break;
                case MediaItemStatus.FileSizeExceeded:
                    statusMessage = Language.___FNT_ExceedsMaximumFileSize;
                    break;
                case MediaItemStatus.OriginalImportItemCopyError:
                    statusMessage = Language.___FNT_OriginalImportItemCopyError;
                    break;
                // Unlisted statuses go to the unknown group rather than throwing.
                default:
                    statusMessage = Language.___Unknown;
                    break;
            }

            AddFileNotTransferredToReasonViewModel(unTransferredFile, fileNotTransferredReasonViewModels, statusMessage);
        }
        /// <summary>
        /// Associate the reason string with a <see cref="ReasonViewModel"/> and then associate this
        /// FilesNotTransferred with the model.
        /// </summary>
        /// <param name="fileNotTransferred">A FilesNotTransferred instance.</param>
        /// <param name="fileNotTransferredReasonViewModels">The dictionary that will contain the ViewModel.
        /// </param>
        /// <param name="statusMessage">A reason description as it appears in the UI.</param>
        [TorroraErrorHandling]
        private void AddFileNotTransferredToReasonViewModel([NotNull] FileNotTransferred fileNotTransferred,
                                                            [NotNull] IDictionary<string, ReasonViewModel> fileNotTransferredReasonViewModels,
                                                            [NotNull] string statusMessage)
        {
            // Groups are keyed by the localized message text, so two statuses with the same text,
            // e.g. UnsupportedCodec and UnsupportedFormat, end up in one group.
            ReasonViewModel reasonViewModel;
            // A group is added to FileNotTransferredReasons only the first time its message is
            // seen, so groups keep the order in which their first file occurred.
            if (!fileNotTransferredReasonViewModels.TryGetValue(statusMessage, out reasonViewModel))
            {
                reasonViewModel = new ReasonViewModel(statusMessage);
                fileNotTransferredReasonViewModels.Add(statusMessage, reasonViewModel);
                FileNotTransferredReasons.Add(reasonViewModel);
            }

            // The file item takes the group as its tree parent, matching the Children list it is
            // added to next.
            var fileNotTransferredViewModel = new FileNotTransferredViewModel(fileNotTransferred, reasonViewModel);

            reasonViewModel.Children.Add(fileNotTransferredViewModel);

        }

        /// <summary>
        /// Add a link to expand/collapse the content
        /// </summary>
        /// <param name="linkText">The Link's label - eg No Received Files button</param>
        public void AddLink(string linkText)
        {
            // The command toggles the expanded state each time it runs; it has no CanExecute, so
            // it is always enabled.
            ICommand cmd = new CommandBase(arg => { ExpandContent = !ExpandContent; });
            // Calling again replaces Link without raising a property change, so a view already
            // bound keeps the old link.
            Link = new LinkViewModel(linkText, cmd, null, "UntransferredFiles");         
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets or sets a value indicating whether content expandable area is displayed or not.
        /// </summary>
        public bool ExpandContent
        {
            get { return _expandContent; }
            set
            {
                _expandContent = value;
                OnPropertyChanged("ExpandContent");
            }
        }
        #endregion
        
    }

    /// <summary>
    /// View model for a file not transferred reason
    /// </summary>
    public class ReasonViewModel : TreeItemViewModelBase
    {
        #region Fields

        private readonly string _reason;
        #endregion

        #region Constructors
        /// <summary>
        /// A group is a root tree node with no parent, created collapsed.
        /// </summary>
        public ReasonViewModel(string reason) : base(null, false)
        {
            _reason = reason;
        }

        #endregion

        #region Properties 

        /// <summary>
        /// Gets the reason string
        /// </summary>
        public string Reason
        {
            get
            {
                return _reason;
            }
        }

        #endregion
    }

    /// <summary>
    /// View model for a file not transferred
    /// </summary>
    public class FileNotTransferredViewModel : TreeItemViewModelBase
    {
        /// <summary>
        /// Construct an instance of <see cref="FileNotTransferredViewModel"/>
        /// </summary>
        public FileNotTransferredViewModel(FileNotTransferred fileNotTransferred, ReasonViewModel parent) : base(parent, false)
        {
            // Title shows just the file name; FilePath keeps the path as it was originally given,
            // for display alongside it.
            Title = fileNotTransferred.FilePath.FileName;
            FilePath = fileNotTransferred.FilePath.OriginalPath;
        }

        /// <summary>
        /// Gets the title
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Gets the file path
        /// </summary>
        public string FilePath { get; private set; }
    }
}
