/*
 * Win32 constants for device-change notifications and for opening handles: the WM_DEVICECHANGE
 * message with its DBT event and device-type codes, the window-handle notification flag,
 * CreateFile share and creation values, the invalid-handle value of -1, and the wait success code.
 */
using System;

internal class Win32Native
{
    public const int WM_DEVICECHANGE = 0x0219;
    public const int DBT_DEVICEARRIVAL = 0x8000;
    public const int DBT_DEVICEQUERYREMOVE = 0x8001;
    public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
    public const int DBT_DEVTYP_VOLUME = 2;
    public const int DBT_DEVTYP_DEVICEINTERFACE = 5;
    public const int DBT_CUSTOMEVENT = 0x8006;
    public const int DBT_DEVTYP_HANDLE = 6;
    public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
    public const int OPEN_EXISTING = 3;
    public const int FILE_SHARE_READ = 1;
    public const int FILE_SHARE_WRITE = 2;
    public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
    public const int WAIT_OBJECT_0 = 0;
}
