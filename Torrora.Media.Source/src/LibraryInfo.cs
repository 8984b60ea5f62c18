/*
 * Holds a library's ID, which may be unset, and its track count, where -1 marks an unknown count.
 * Reading LibraryId before it is set throws, so check IsLibraryIdAvailable first.
 */
using System;

namespace Torrora.Media.Source
{
  public class LibraryInfo
  {
    private long? _libraryId;
    private long _numberOfTracks;

    public LibraryInfo()
    {
      _libraryId = null;
      _numberOfTracks = -1L;
    }

    public bool IsLibraryIdAvailable()
    {
      return _libraryId.HasValue;
    }

    public long LibraryId
    {
      get { if (!_libraryId.HasValue) { throw new InvalidOperationException(); } return _libraryId.Value; }
      set { _libraryId = value; }
    }

    public long NumberOfTracks
    {
      get { return _numberOfTracks; }
      set { _numberOfTracks = value; }
    }
  }
}
