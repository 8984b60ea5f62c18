/*
 * Records one picture list's change type and a signed reference-count difference per file item id.
 */
using System.Collections.Generic;

namespace Torrora.Media.Source.Pictures
{
    public class PictureListStructureChange
    {
        public PictureListChangeType ChangeType;
        public IntegerFsdsListId PictureListId;
        public Dictionary<IntegerFsdsFileItemId, int> PictureRefCountDiff = new Dictionary<IntegerFsdsFileItemId, int>();
    }
}
