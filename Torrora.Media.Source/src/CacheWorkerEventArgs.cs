/*
 * Result of a cache worker run: its status, an optional exception, and the ids of tracks whose art
 * changed, held in a list that starts empty and can be replaced.
 */
using System;
using System.Collections.Generic;
using Torrora.Media.Music;

namespace Torrora.Media.Source
{
    public sealed class CacheWorkerEventArgs : EventArgs
    {
        private readonly CacheStatus _result;
        private readonly Exception _error;

        public CacheWorkerEventArgs(CacheStatus result)
        {
            _result = result;
            TracksWithUpdatedArt = new List<IntegerTrackId>();
        }

        /// <summary>
        /// Chains to the status constructor, so the art list is created here too.
        /// </summary>
        public CacheWorkerEventArgs(CacheStatus result, Exception exception) : this(result)
        {
            _error = exception;
        }

        public Exception Error
        {
            get { return _error; }
        }

        public CacheStatus Result
        {
            get { return _result; }
        }

        public IList<IntegerTrackId> TracksWithUpdatedArt { get; set; }
    }
}
