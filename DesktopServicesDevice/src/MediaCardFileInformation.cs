/*
 * Immutable description of one media card file, built from native UTF-16 strings plus a size and a
 * modified time. Both constructors copy the strings straight away, so the native buffers may be
 * freed afterwards. The two constructors differ only in whether the time arrives as a FILETIME
 * struct or as a 64-bit file time.
 */
using System;
using CalneVio.Services.Device.FileSystem;

using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.Events;
using Torrora.Common.Utilities;
using CalneVio.Services.Interfaces;

unsafe class MediaCardFileInformation : IMediaCardFileInformation
{
    private String m_filename;
    private String m_path;
    private ulong m_size;
    private DateTime m_modifiedTime;

    public unsafe MediaCardFileInformation(ushort* filename, ushort* path, Int64 size, _FILETIME modifiedTime)
    {
        // EventUtilities first folds the FILETIME into one 64-bit count, and DateTime.FromFileTime
        // then turns that count into local time.
        m_modifiedTime = DateTime.FromFileTime(EventUtilities.FILETIME_to_int64(modifiedTime));
        // ushort* is reinterpreted as char*, and the String constructor copies up to the first
        // zero character.
        m_path = new String((char*)path);
        m_filename = new String((char*)filename);
        // Stored unsigned: a negative size wraps, so -1 becomes ulong.MaxValue, and Size casts it
        // back to the same Int64.
        m_size = (ulong)size;
    }
    
    public unsafe MediaCardFileInformation(ushort* filename, ushort* path, Int64 size, Int64 modifiedTime)
    {
        m_modifiedTime = DateTime.FromFileTime(modifiedTime);
        m_path = new String((char*)path);
        m_filename = new String((char*)filename);
        m_size = (ulong)size;
    }

    #region IMediaCardFileInformation Members

    public DateTime ModifedDate
    {
        get
        {
            return this.m_modifiedTime;
        }
    }

    public Int64 Size
    {
        get
        {
            return (Int64)this.m_size;
        }
    }

    public String Filename
    {
        get
        {
            return this.m_filename;
        }
    }

    public String Path
    {
        get
        {
            return this.m_path;
        }
    }
    #endregion
}
