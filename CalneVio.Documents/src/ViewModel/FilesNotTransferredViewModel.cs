/*
 * Builds a two-level tree of the files a sync did not transfer, grouped by localized reason text.
 * The constructor walks SyncResult.FilesNotTransferred and maps each entry's status code to a
 * message. AddFileNotTransferredToReasonViewModel then creates one ReasonViewModel per distinct
 * message and adds a FileNotTransferredViewModel row under it. A link added through AddLink
 * toggles ExpandContent to show or hide the details.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CalneVio.Common;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using Torrora.Common.Utilities;
using Torrora.Media;
using Torrora.Common.Filesystem;
using Torrora.Media.CommandRunner;
using Torrora.Media.Transport;
using Torrora.Media.Transport.DataTransportImp;

namespace CalneVio.Documents.ViewModel
{
	public class FilesNotTransferredViewModel : ViewModelBase
	{
		private bool _expandContent;

		public FilesNotTransferredViewModel( SyncResult e )
		{
			FileNotTransferredReasons = new ObservableCollection<ReasonViewModel>();

			// The content starts collapsed; the setter also raises a change notification.
			ExpandContent = false;

			// Groups are keyed by message text, so different codes that map to the same message
			// share one group.
			var fileNotTransferredReasonViewModels = new Dictionary<string, ReasonViewModel>();
			foreach( var fileNotTransferred in e.FilesNotTransferred )
			{
				var unTransferredFile = fileNotTransferred as UnTransferredFile;
				if( unTransferredFile != null )
				{
					AddUnsupported( fileNotTransferredReasonViewModels, unTransferredFile );
				}
				else
				{
					// Entries that are neither kind trip this assertion; the null check below
					// still guards the cast.
					Validate.AssertIsTrue<InvalidOperationException>( fileNotTransferred is SyncErrorFile );
					var syncErrorFile = fileNotTransferred as SyncErrorFile;
					if( syncErrorFile != null )
					{
					    AddSyncError(fileNotTransferredReasonViewModels, syncErrorFile);
					}
				}
			}
		}

		public ObservableCollection<ReasonViewModel> FileNotTransferredReasons { get; private set; }

	    private void AddSyncError(IDictionary<string, ReasonViewModel> fileNotTransferredReasonViewModels, SyncErrorFile syncErrorFile)
	    {
            var syncFailureConvertedMessage = string.Empty;
	        DataTransportStatus.StatusMessage statusMessage = syncErrorFile.SyncErrorReason;
	        // Each listed transport status gets its own message, and any other status falls into
	        // the unspecified-error group.
	        switch (statusMessage)
	        {
	            case DataTransportStatus.StatusMessage.FILE_IN_USE:
	                syncFailureConvertedMessage = Language.___FileInUse;
	                break;
	            case DataTransportStatus.StatusMessage.FILE_MISSING:
	                syncFailureConvertedMessage = Language.___FileMissing;
	                break;
	            case DataTransportStatus.StatusMessage.MAX_PATH_LIMIT_EXCEEDED:
	                syncFailureConvertedMessage = Language.___PathExceedsMaxLength;
	                break;
	            case DataTransportStatus.StatusMessage.SOURCE_UNAVAILABLE:
	                syncFailureConvertedMessage = Language.___SourceUnavailable;
	                break;
	            case DataTransportStatus.StatusMessage.TRANSFORM_ERROR:
	                syncFailureConvertedMessage = Language.___TransformError;
	                break;
	            case DataTransportStatus.StatusMessage.MOVE_FAILED:
	                syncFailureConvertedMessage = Language.___MoveFailed;
	                break;
                case DataTransportStatus.StatusMessage.ACCESS_DENIED:
                    syncFailureConvertedMessage = Language.___AccessDenied;
                    break;
                default:
	                syncFailureConvertedMessage = Language.___UnspecifiedError;
	                break;
	        }

	        AddFileNotTransferredToReasonViewModel(syncErrorFile, fileNotTransferredReasonViewModels, syncFailureConvertedMessage);
	    }

	    private void AddUnsupported( IDictionary<string, ReasonViewModel> fileNotTransferredReasonViewModels, UnTransferredFile unTransferredFile )
		{
			var unsupportedConvertedMessage = string.Empty;

			MediaItemStatus unTransferredReason = unTransferredFile.UntransferredReason;
			switch( unTransferredReason )
			{
				case MediaItemStatus.METADATA_UNSUPPORTED_SEMANTIC_ERROR:
					unsupportedConvertedMessage = Language.___Unsupported;
					break;
				case MediaItemStatus.FILE_HAS_DRM:
					unsupportedConvertedMessage = Language.___DRMLabel;
					break;
				case MediaItemStatus.NOT_ENCOUGH_SPACE:
				    unsupportedConvertedMessage = Language.DriveOutOfSpace;
					break;
				// These three codes share one message, so such files end up in the same group.
				case MediaItemStatus.METADATA_UNSUPPORTED_SYNTAX_ERROR:
				case MediaItemStatus.METADATA_UNSUPPORTED:
				case MediaItemStatus.MEDIA_UNSUPPORTED_IO_ERROR:
				    unsupportedConvertedMessage = Language.UnsupportedTypeLabel;
					break;
				case MediaItemStatus.FILE_NOT_FOUND:
				    unsupportedConvertedMessage = Language.NotFoundLabel;
					break;
				case MediaItemStatus.FILE_IS_UNC:
				    unsupportedConvertedMessage = Language.UNCPathLabel;
					break;
				case MediaItemStatus.MAXIMUM_FILE_SIZE_EXCEEDED:
				    unsupportedConvertedMessage = Language.MaximumFileSizeExceeded;
					break;
				default:
					// Any status not listed above is grouped under the unknown label.
					unsupportedConvertedMessage = Language.___Unknown;
					break;
			}

		    AddFileNotTransferredToReasonViewModel( unTransferredFile, fileNotTransferredReasonViewModels, unsupportedConvertedMessage );
		}

		private void AddFileNotTransferredToReasonViewModel(FileNotTransferred fileNotTransferred, IDictionary<string, ReasonViewModel> fileNotTransferredReasonViewModels, string statusMessage)
		{
		    ReasonViewModel reasonViewModel;
			// Example: messages A, B, A produce groups A and B, and A holds two files.
			if( !fileNotTransferredReasonViewModels.TryGetValue( statusMessage, out reasonViewModel ) )
			{
				reasonViewModel = new ReasonViewModel( statusMessage );
				fileNotTransferredReasonViewModels.Add( statusMessage, reasonViewModel );
				// Groups appear in the order their first file was met.
				FileNotTransferredReasons.Add( reasonViewModel );
			}

			// The row gets its group as parent and is also added to that group's Children.
			var fileNotTransferredViewModel = new FileNotTransferredViewModel( fileNotTransferred, reasonViewModel );
			reasonViewModel.Children.Add( fileNotTransferredViewModel );
		}

		public LinkViewModel Link { get; private set; }

		/// <summary>
		/// Link stays null until this is called, and each call replaces it. Every run of the
		/// command flips ExpandContent.
		/// </summary>
		public void AddLink( string linkText )
		{
			var toggleCommand = new CommandBase( delegate { ExpandContent = !ExpandContent; } );
			Link = new LinkViewModel( linkText, toggleCommand );
		}

		public bool ExpandContent
		{
			get
			{
				return _expandContent;
			}
			set
			{
				_expandContent = value;
				// Raises the notification even when the value does not change.
				OnPropertyChanged( "ExpandContent" );
			}
		}
	}

	public class ReasonViewModel : Common.ViewModel.Helpers.TreeItemViewModelBase
	{
		public ReasonViewModel( string reason )
			: base( null, false )
		{
			_reason = reason;
		}

		private readonly string _reason;

		public string Reason
		{
			get { return _reason; }
		}
	}

	public class FileNotTransferredViewModel : Common.ViewModel.Helpers.TreeItemViewModelBase
	{
		public FileNotTransferredViewModel( FileNotTransferred fileNotTransferred, ReasonViewModel parent )
			: base( parent, false )
		{
			Title = fileNotTransferred.Title;
			// The path is shown as first given, via OriginalPath.
			FilePath = fileNotTransferred.FilePath.OriginalPath;
		}

		public string Title { get; private set; }
		public string FilePath { get; private set; }
	}
}
