/*
 * Carries one change to a list: its kind, the list ID, and per-item reference-count deltas and
 * album-art paths. Both dictionaries start empty.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;

namespace Torrora.Media.Source
{
  public class ListStructureChange
  {
    public ListChangeType ChangeType;
    public IntegerMediaId ListId;
    public Dictionary<IntegerMediaId, int> MediaItemsRefCountDiff = new Dictionary<IntegerMediaId, int>();
    public Dictionary<IntegerMediaId, IFilePath> MediaItemsAlbumArtDiff = new Dictionary<IntegerMediaId, IFilePath>();
  }
}
