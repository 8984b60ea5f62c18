/*
 * Carries library load progress to LibraryLoadStatus event handlers. The Source layer's progress
 * value and count are translated into this namespace's own LibraryLoadStatus and read-only fields.
 * All values are fixed at construction, and the parameterless constructor yields zero counts in
 * the Complete state.
 */
using System;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// This class contains the event parameters for the LibraryLoadStatus event
    /// </summary>
    public class LibraryLoadStatusEventArgs : EventArgs
    {
        private readonly int _currentProgressCount;
        private readonly LibraryLoadStatus _libLoadStatus;
        private readonly int _totalProgressCount;

        public int CurrentProgressCount
        {
            get
            {
                return _currentProgressCount;
            }
        }

        public LibraryLoadStatus LibLoadStatus
        {
            get
            {
                return _libLoadStatus;
            }
        }

        public int TotalProgressCount
        {
            get
            {
                return _totalProgressCount;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="libEventArgs">The library LibraryLoadProgressEventArgs to convert to a LibraryLoadStatusEventArgs</param>
        public LibraryLoadStatusEventArgs(Source.LibraryLoadProgressEventArgs libEventArgs)
        {
            // The count is copied as-is. Only the progress kind needs translating between the two
            // enumerations.
            _currentProgressCount = libEventArgs.CurrentProgressCount;

            // Each named Source value maps to the same-named local value. For example,
            // Source.LibraryLoadProgress.LoadTrack becomes LibraryLoadStatus.LoadTrack.
            switch (libEventArgs.LibraryLoadProgress)
            {
                case Source.LibraryLoadProgress.Failed:
                    _libLoadStatus = LibraryLoadStatus.Failed;
                    break;

                case Source.LibraryLoadProgress.Cancelled:
                    _libLoadStatus = LibraryLoadStatus.Cancelled;
                    break;

                case Source.LibraryLoadProgress.Start:
                    _libLoadStatus = LibraryLoadStatus.Start;
                    break;

                case Source.LibraryLoadProgress.Complete:
                    _libLoadStatus = LibraryLoadStatus.Complete;
                    break;

                case Source.LibraryLoadProgress.LoadTrack:
                    _libLoadStatus = LibraryLoadStatus.LoadTrack;
                    break;

                // Any Source value without a case of its own is reported as Complete, so handlers
                // always receive one of the five local states.
                default:
                    _libLoadStatus = LibraryLoadStatus.Complete;
                    break;
            }

        }

        /// <summary>
        /// Gives a finished-looking status with no progress, for raising the event without a Source
        /// progress object.
        /// </summary>
        public LibraryLoadStatusEventArgs()
        {
            _currentProgressCount = 0;
            _totalProgressCount = 0;
            _libLoadStatus = LibraryLoadStatus.Complete;
        }
    }
}
