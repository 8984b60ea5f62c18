/*
 * Holds the media reference and display name of an item whose change failed. Both properties can
 * be reassigned after construction.
 */
namespace Torrora.Media.Sync.MobileMediaSync
{
    public class FailedChange
    {
        public FailedChange(IMediaRef id, string name)
        {
            MediaItemId = id;
            MediaItemName = name;
        }

        public IMediaRef MediaItemId
        {
            get;
            set;
        }
        
        public string MediaItemName
        {
            get;
            set;
        }
    }
}
