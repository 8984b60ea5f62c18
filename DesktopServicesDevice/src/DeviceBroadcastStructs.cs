/*
 * Managed layouts of the Win32 device-change broadcast structures: a common header, a handle
 * notification and a volume notification, whose unit mask has one bit per drive letter. Field
 * order must match the native layout.
 */
using System;

internal struct DEV_BROADCAST_HANDLE
{
    public int dbch_size;
    public int dbch_devicetype;
    public int dbch_reserved;
    public IntPtr dbch_handle;
    public IntPtr dbch_hdevnotify;
    public Guid dbch_eventguid;
    public int dbch_nameoffset;
    public byte dbch_data;
    public byte dbch_data1;
}

internal struct DEV_BROADCAST_HDR
{
    public uint dbch_size;
    public uint dbch_devicetype;
    public uint dbch_reserved;
}

internal struct DEV_BROADCAST_VOLUME
{
    public uint dbcv_size;
    public uint dbcv_devicetype;
    public uint dbcv_reserved;
    public uint dbcv_unitmask;
    public short dbcv_flags;
}
