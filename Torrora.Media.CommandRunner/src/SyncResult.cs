/*
 * Collects the outcome of one sync run: an overall status, an optional exception, per-media-source
 * counters and the files that failed to transfer. Assigning the untransferred-file or error-file
 * lists also derives the warning flags and the combined SyncError value, so those mostly follow
 * from the lists rather than being set on their own. Totals are created up front for the
 * MediaSource values other than Unset, and SyncMediaSource selects which entry
 * SyncTotalsForCurrentMediaSource reads and writes. Enumerating the result walks untransferred
 * files first and then sync error files through the nested FileIterator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torrora.Media.Transport;
using StatusMessage = Torrora.Media.Transport.DataTransportStatus.StatusMessage;

// ReSharper disable once CheckNamespace
namespace Torrora.Media.CommandRunner
{
    /// <summary>
    /// Derives from EventArgs so it can be handed to event handlers; the non-generic IEnumerable
    /// yields each failed file as object.
    /// </summary>
    public class SyncResult : EventArgs, IEnumerable
    {
        /// <summary>
        /// A default result starts as Ok with no errors, no warnings, empty file lists and zeroed
        /// totals.
        /// </summary>
        public SyncResult() : this(SyncResultStatus.Ok)
        {
        }

        public SyncResult(SyncResultStatus status)
        {
            _errors = SyncError.None;
            _status = status;
            _filesNotFoundWarning = false;
            _unsupportedFilesWarning = false;
            _untransferredFiles = new List<UnTransferredFile>();
            _syncErrorFiles = new List<SyncErrorFile>();
            _interruptedError = StatusMessage.Unset;
            _syncMediaSource = MediaSource.Unset;
            AlbumArtImportFailure = false;

            InitializeSyncTotals();
        }

        private void InitializeSyncTotals()
        {
            _syncTotals = new Dictionary<MediaSource, SyncTotals>();
            // Enum.GetValues returns one element per name, so an aliased value comes up more than
            // once; indexer assignment below overwrites the entry where Add would throw on the
            // duplicate key.
            foreach (MediaSource mediaSource in Enum.GetValues(typeof (MediaSource)))
            {
                if (mediaSource == MediaSource.Unset)
                    continue;
                // Names that alias one value (MediaSource holds several) share one entry.
                _syncTotals[(MediaSource) mediaSource] = new SyncTotals();
            }
        }

        /// <summary>
        /// Same as the status-only constructor but also keeps the exception; the other constructors
        /// leave Exception null.
        /// </summary>
        public SyncResult(SyncResultStatus status, Exception exception)
            : this(status)
        {
            _exception = exception;
        }

        public Exception Exception
        {
            get { return _exception; }
        }

        /// <summary>
        /// Maps a transport message onto Status: CopyCanceled gives Canceled, SourceIOError gives
        /// UnauthorizedAccessException, and any other message, Unset and None included, gives
        /// Interrupted. Unlike ErrorSyncInterruptedMsg it does not store the message.
        /// </summary>
        public void SetSyncErrorStatus(StatusMessage statusMessage)
        {
            switch (statusMessage)
            {
                default:
                    Status = SyncResultStatus.Interrupted;
                    break;

                case StatusMessage.CopyCanceled:
                    Status = SyncResultStatus.Canceled;
                    break;

                case StatusMessage.SourceIOError:
                    Status = SyncResultStatus.UnauthorizedAccessException;
                    break;
            }
        }

        /// <summary>
        /// True once any media source has at least one copied media item; copied providers alone
        /// leave it false, and an empty dictionary gives false.
        /// </summary>
        public bool AnyItemsAdded
        {
            get
            {
                foreach (var stot in SyncTotals.Values)
                {
                    if (stot.CopiedItemCount > 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same scan as AnyItemsAdded, over deleted media items.
        /// </summary>
        public bool AnyItemsDeleted
        {
            get
            {
                foreach (var stot in SyncTotals.Values)
                {
                    if (stot.DeletedItemCount > 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same scan as AnyItemsAdded, over imported media items; imported providers alone leave it
        /// false.
        /// </summary>
        public bool AnyItemsImported
        {
            get
            {
                foreach (var stot in SyncTotals.Values)
                {
                    if (stot.ImportedItemCount > 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Normally derived by the UnTransferredFiles and SyncErrorFiles setters; a value assigned
        /// here is what later list assignments then merge with.
        /// </summary>
        public SyncError Errors
        {
            get { return _errors; }
            set { _errors = value; }
        }

        public SyncResultStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// Read-only: only the UnTransferredFiles and SyncErrorFiles setters raise it, and nothing
        /// in this class clears it.
        /// </summary>
        public bool FilesNotFoundWarning
        {
            get { return _filesNotFoundWarning; }
        }

        /// <summary>
        /// Raised by UnTransferredFiles for unsupported or overflow files; setting it directly does
        /// not change Errors.
        /// </summary>
        public bool UnsupportedFilesWarning
        {
            get { return _unsupportedFilesWarning; }
            set { _unsupportedFilesWarning = value; }
        }

        public SyncTotals SyncTotalsForCurrentMediaSource
        {
            // With SyncMediaSource still Unset the getter throws KeyNotFoundException, because no
            // Unset entry is created; the setter would add one.
            get { return _syncTotals[SyncMediaSource]; }
            set { _syncTotals[SyncMediaSource] = value; }
        }

        public IDictionary<MediaSource, SyncTotals> SyncTotals
        {
            get { return _syncTotals; }
            // Replacing the dictionary drops the prebuilt per-source entries, so the AnyItems
            // checks and SyncTotalsForCurrentMediaSource then see only the keys the new dictionary
            // holds.
            set { _syncTotals = value; }
        }

        /// <summary>
        /// Assigning this list derives FilesNotFoundWarning, UnsupportedFilesWarning and Errors
        /// from each file's UntransferredReason.
        /// </summary>
        public IList<UnTransferredFile> UnTransferredFiles
        {
            get { return _untransferredFiles; }
            set
            {
                // The value must be a List<UnTransferredFile>, since it is cast and not copied;
                // the caller's own list is stored and sorted in place. Warnings and Errors only
                // accumulate across assignments and are never reset here.
                _untransferredFiles = (List<UnTransferredFile>) value;
                _untransferredFiles.Sort();
                foreach (var file in value)
                {
                    // Errors merge file by file: from None, a FileOrDirectoryNotFound file gives
                    // FilesNotFound and a later unsupported file turns that into
                    // BothFilenotfoundAndUnsupported. FilesDidNotFit gives way: a later not-found
                    // file replaces it with FilesNotFound, a later unsupported file with
                    // UnsupportedFiles.
                    switch (file.UntransferredReason)
                    {
                        case MediaItemStatus.FileOrDirectoryNotFound:
                        case MediaItemStatus.NotAvailable:
                            _filesNotFoundWarning = true;
                            if (_errors == SyncError.UnsupportedFiles)
                                _errors = SyncError.BothFilenotfoundAndUnsupported;
                            else if (_errors != SyncError.BothFilenotfoundAndUnsupported)
                                _errors = SyncError.FilesNotFound;
                            break;

                        // An overflow file raises the unsupported warning and records FilesDidNotFit when no
                        // other error is set.
                        case MediaItemStatus.TransferOverflow:
                            _unsupportedFilesWarning = true;
                            if (_errors == SyncError.None)
                                _errors = SyncError.FilesDidNotFit;
                            break;

                        default:
                            _unsupportedFilesWarning = true;
                            if (_errors == SyncError.FilesNotFound)
                                _errors = SyncError.BothFilenotfoundAndUnsupported;
                            else if (_errors != SyncError.BothFilenotfoundAndUnsupported)
                                _errors = SyncError.UnsupportedFiles;
                            break;
                    }
                }
            }
        }

        public IList<SyncErrorFile> SyncErrorFiles
        {
            get { return _syncErrorFiles; }
            set
            {
                // The value must be a List<SyncErrorFile>, stored without copying; an empty list
                // leaves the warnings and Errors untouched.
                _syncErrorFiles = (List<SyncErrorFile>) value;
                if (value.Count > 0)
                {
                    _filesNotFoundWarning = true;
                    // Keeps an already recorded unsupported part as Both; otherwise Errors becomes
                    // FilesNotFound, replacing None or FilesDidNotFit alike.
                    if (_errors == SyncError.UnsupportedFiles || _errors == SyncError.BothFilenotfoundAndUnsupported)
                    {
                        _errors = SyncError.BothFilenotfoundAndUnsupported;
                    }
                    else
                    {
                        _errors = SyncError.FilesNotFound;
                    }
                }
            }
        }

        public IList<UnTransferredFile> TransferOverFlowFiles
        {
            // Returns a new list holding the untransferred files whose reason is transfer overflow.
            get
            {
                IList<UnTransferredFile> results = new List<UnTransferredFile>();
                if (_untransferredFiles != null)
                {
                    foreach (var file in _untransferredFiles)
                    {
                        if (file.UntransferredReason == MediaItemStatus.TransferOverflow)
                            results.Add(file);
                    }
                }
                return results;
            }
            // Unlike the UnTransferredFiles setter, this stores the list unsorted and derives no
            // warnings or Errors, and every entry becomes part of UnTransferredFiles whatever its
            // reason.
            set { _untransferredFiles = (List<UnTransferredFile>) value; }
        }

        public StatusMessage ErrorSyncInterruptedMsg
        {
            get { return _interruptedError; }
            set
            {
                _interruptedError = value;
                // Any real message forces Status to Interrupted; setting Unset or None later
                // stores the message but leaves Status as it was.
                if (value != StatusMessage.Unset && value != StatusMessage.None)
                    _status = SyncResultStatus.Interrupted;
            }
        }

        /// <summary>
        /// Counts both lists, treating a null list as empty, which matches the number of items the
        /// enumerator yields.
        /// </summary>
        public int Count
        {
            get
            {
                var count = 0;
                if (_untransferredFiles != null)
                    count += _untransferredFiles.Count;
                if (_syncErrorFiles != null)
                    count += _syncErrorFiles.Count;
                return count;
            }
        }

        /// <summary>
        /// Builds a new combined list on each call, untransferred files first and then sync error
        /// files, so changes to it do not reach this result.
        /// </summary>
        public IList<FileNotTransferred> FilesNotTransferred
        {
            get
            {
                IList<FileNotTransferred> results = new List<FileNotTransferred>();
                if (_untransferredFiles != null)
                {
                    foreach (var file in _untransferredFiles)
                    {
                        results.Add(file);
                    }
                }
                if (_syncErrorFiles != null)
                {
                    foreach (var file in _syncErrorFiles)
                    {
                        results.Add(file);
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Starts as Unset, which has no totals entry.
        /// </summary>
        public MediaSource SyncMediaSource
        {
            get { return _syncMediaSource; }
            set { _syncMediaSource = value; }
        }

        public bool AlbumArtImportFailure { get; set; }
        /// <summary>
        /// Defaults to Individual, the enum's zero value, since no constructor sets it.
        /// </summary>
        public SyncMode SyncMode { get; set; }

        /// <summary>
        /// Returns a fresh iterator positioned before the first file; it reads this result's lists
        /// directly rather than a snapshot.
        /// </summary>
        public virtual IEnumerator GetEnumerator()
        {
            return new FileIterator(this);
        }

        #region Nested type: FileIterator

        /// <summary>
        /// A three-state machine that moves from Unsupported to Errors to Done. The List
        /// enumerators underneath throw InvalidOperationException if a list is modified during the
        /// walk.
        /// </summary>
        public class FileIterator : IEnumerator
        {
            private readonly SyncResult _syncResult;

            private ListState _listState;

            private IEnumerator<SyncErrorFile> _syncErrorFileList;
            private IEnumerator<UnTransferredFile> _unsupportedFileList;

            public FileIterator(SyncResult sr)
            {
                _syncResult = sr;
                // Reset picks the starting list, so a new iterator is ready for MoveNext without a
                // separate Reset call.
                Reset();
            }

            #region IEnumerator Members

            public bool MoveNext()
            {
                switch (_listState)
                {
                    case ListState.Unsupported:
                        if (_unsupportedFileList.MoveNext())
                        {
                            return true;
                        }
                        // When the first list runs out, switch to the error list and recurse once
                        // so this same call returns the first error file; an empty error list then
                        // falls through to Done and false.
                        if (_syncResult._syncErrorFiles != null)
                        {
                            _listState = ListState.Errors;
                            _syncErrorFileList = _syncResult._syncErrorFiles.GetEnumerator();
                            return MoveNext();
                        }
                        _listState = ListState.Done;
                        return false;
                    case ListState.Errors:
                        if (_syncErrorFileList.MoveNext())
                        {
                            return true;
                        }
                        _listState = ListState.Done;
                        return false;
                    // Done stays Done; only Reset restarts the walk.
                    default:
                        return false;
                }
            }

            public object Current
            {
                get
                {
                    // In the Done state there is no current file and null is returned.
                    switch (_listState)
                    {
                        case ListState.Unsupported:
                            return _unsupportedFileList.Current;
                        case ListState.Errors:
                            return _syncErrorFileList.Current;
                        default:
                            return null;
                    }
                }
            }

            public void Reset()
            {
                // A null untransferred list starts straight at the errors; a non-null empty one
                // reaches them through MoveNext instead.
                if (_syncResult._untransferredFiles != null)
                {
                    _unsupportedFileList = _syncResult._untransferredFiles.GetEnumerator();
                    _listState = ListState.Unsupported;
                }
                else if (_syncResult._syncErrorFiles != null)
                {
                    _syncErrorFileList = _syncResult._syncErrorFiles.GetEnumerator();
                    _listState = ListState.Errors;
                }
                else
                {
                    _listState = ListState.Done;
                }
            }

            #endregion

            #region Nested type: ListState

            private enum ListState
            {
                Unsupported,
                Errors,
                Done
            } ;

            #endregion
        };

        #endregion

        #region Fields

        private SyncError _errors;
        /// <summary>
        /// Set only by the constructor that takes an exception.
        /// </summary>
        private readonly Exception _exception;
        private bool _filesNotFoundWarning;
        private StatusMessage _interruptedError;
        private SyncResultStatus _status;
        private List<SyncErrorFile> _syncErrorFiles;
        private List<UnTransferredFile> _untransferredFiles;
        private bool _unsupportedFilesWarning;
        private MediaSource _syncMediaSource;
        /// <summary>
        /// Holds the entries built by InitializeSyncTotals until SyncTotals is reassigned.
        /// </summary>
        private IDictionary<MediaSource, SyncTotals> _syncTotals;

        #endregion
    }
}
