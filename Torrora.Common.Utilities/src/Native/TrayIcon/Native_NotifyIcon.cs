using System;
using System.Diagnostics.CodeAnalysis;

namespace Torrora.Common.Utilities.Native.TrayIcon
{
    /// <summary>
    /// Identifies which icon-level mouse action triggered a tray notification.
    /// </summary>
    public enum MouseEvent
    {
        MouseMove,
        IconRightMouseDown,
        IconLeftMouseDown,
        IconRightMouseUp,
        IconLeftMouseUp,
        IconMiddleMouseDown,
        IconMiddleMouseUp,
        IconDoubleClick,
        BalloonToolTipClicked,
    }

    /// <summary>
    /// Defines the event that occurs when an end-user uses the keyboard to select a NotifyIcon.
    /// </summary>
    public enum KeyboardEvent
    {
        /// <summary>
        /// Specifies that the icon was selected by pressing the ENTER key.
        /// </summary>
        EnterKeyClicked,
    }

    /// <summary>
    /// A bit mask telling the shell which fields of the icon data are valid. The values can be
    /// combined.
    /// </summary>
    [Flags]
    public enum IconDataMembers
    {
        Message = unchecked(0x00000001),
        Icon = unchecked(0x00000002),
        Tip = unchecked(0x00000004),
        State = unchecked(0x00000008),
        Info = unchecked(0x00000010),
        Realtime = unchecked(0x00000040),
        UseLegacyToolTips = unchecked(0x00000080),
    }

    /// <summary>
    /// Flags for balloon notifications.
    /// </summary>
    public enum BalloonFlags
    {
        /// <summary>
        /// Values 0x0 to 0x4 pick an icon type and are used alone. NoSound, LargeIcon and
        /// RespectQuietTime are bits ORed with them, even though the enum has no [Flags].
        /// </summary>
        None = 0x0,
        Info = 0x1,
        Warning = 0x2,
        Error = 0x3,
        User = 0x4,
        NoSound = 0x10,
        LargeIcon = 0x20,
        RespectQuietTime = unchecked(0x00000080),
    }

    /// <summary>
    /// Represents a windows notify icon operation.
    /// </summary>
    public enum NotifyCommand
    {
        /// <summary>
        /// These values are the operation codes handed to the shell's notify-icon call.
        /// </summary>
        Add = unchecked(0x00000000),
        Modify = unchecked(0x00000001),
        Delete = unchecked(0x00000002),
        SetFocus = unchecked(0x00000003),
        SetVersion = unchecked(0x00000004),
    }

    /// <summary>
    /// Hidden is a bit in the icon state; Visible is the absence of that bit.
    /// </summary>
    public enum IconState
    {
        Visible = unchecked(0x00000000),
        Hidden = unchecked(0x00000001),
    }

    /// <summary>
    /// Selects the notify-icon behaviour to request through SetVersion. Higher values enable newer
    /// behaviour.
    /// </summary>
    public enum NotifyIconVersion
    {
        Win95 = unchecked(0x0),
        Win2000 = unchecked(0x00000003),
        Vista = unchecked(0x00000004),
    }
}
