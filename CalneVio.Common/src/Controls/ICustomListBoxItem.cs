/*
 * Contract for list box items that can switch rubber-band selection and dragging on or off and
 * that expose mouse move and mouse leave events.
 */
using System.Windows.Input;

namespace CalneVio.Common.Controls
{
    public interface ICustomListBoxItem
    {
        bool IsRubberBandEnabled { get; set; }

        bool IsDragEnabled { get; set; }

        bool IsSelected { get; set; }

        event MouseEventHandler MouseMove;

        event MouseEventHandler MouseLeave;
    }
}
