/*
 * Internal enum marking whether an item was copied or cut.
 */
namespace CalneVio.Documents.Utility
{
    enum CutCopyItemStatus
    {
        Copied, 
        Cut
    }
}
