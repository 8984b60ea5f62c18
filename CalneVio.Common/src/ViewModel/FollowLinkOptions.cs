/*
 * Only two values exist: 0 for CloseCurrentWindow and its aliases, and 1 for None and StayOpen.
 */
namespace CalneVio.Common.ViewModel
{
    public enum FollowLinkOptions
    {
        CloseCurrentWindow = 0,
        None,
        CloseDialog = CloseCurrentWindow,
        ClosesParentDialog = CloseCurrentWindow,
        Default = CloseCurrentWindow,
        StayOpen = None
    }
}
