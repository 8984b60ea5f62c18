/*
 * Two independent flags for each media item: its checked state and its selection state.
 */
namespace CalneVio.Media.ViewModel
{
    public interface ISelectableMediaViewModel
    {
        bool Checked { get; set; }
        bool IsSelected { get; set; }
    }
}
