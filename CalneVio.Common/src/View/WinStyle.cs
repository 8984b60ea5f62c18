/*
 * Window style flags built from two bits, NO_ICON as 1 and NO_CLOSE as 2; most of the named styles
 * are aliases of NO_ICON.
 */
using System;

namespace CalneVio.Common.View
{
    [Flags]
    public enum WinStyle
    {
        NO_ICON = 1,
        NO_CLOSE = 2,
        Standard = 0,
        Dialog = NO_ICON,
        DLGSTYLE = NO_ICON,
        DialogWindow = NO_ICON,
        OpenDialog = NO_ICON,
        FixedDialog = NO_ICON,
        Fixed = NO_ICON,
        DeviceStyle = NO_ICON,
        OK_CancelNoHelp = NO_ICON,
        NoResizeNoMinimizeNoMaximize = NO_ICON,
        ThinFlatBorder = NO_ICON,
        ONLY_CLOSE_BUTTON = NO_ICON,
        /// <summary>
        /// Both bits are set, giving 3, so a HasFlag test for either bit returns true.
        /// </summary>
        ClosedDialogNoMinMax = NO_ICON | NO_CLOSE,
        PopupWindow = NO_ICON | NO_CLOSE
    }
}
