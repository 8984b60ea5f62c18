/*
 * Defines a two-state check flag and an interface that wraps one media item with check and
 * uncheck.
 */
namespace Torrora.Media.Sync
{
    public enum CheckedState { Checked, Unchecked }

    public interface ICheckableMediaItem
    {
        CheckedState CurrentState { get; set; }
        IMediaItem WrappedItem { get; }
        void Check();
        void Uncheck();
    }
}
