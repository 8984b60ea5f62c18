/*
 * Lists the four kinds of change to a picture list: new, existing, renamed, removed.
 */
namespace Torrora.Media.Source.Pictures
{
    public enum PictureListChangeType
    {
        NewPictureList,
        ExistingPictureList,
        RenamedPictureList,
        RemovedPictureList
    }
}
