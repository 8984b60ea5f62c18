/*
 * Carries one flag recording whether the file system was locked; the flag is set at construction
 * and can be changed later. The U1 attributes marshal the bool as a single byte across the native
 * boundary.
 */
#region Using Directives
using System.Runtime.InteropServices;

#endregion

class DeviceLockCookie
{
    bool m_lockedFileSystem;

    public bool LockedFileSystem
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return this.m_lockedFileSystem;
        }

        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            this.m_lockedFileSystem = value;
        }
    }

    public DeviceLockCookie([MarshalAs(UnmanagedType.U1)] bool lockedFileSystem)
    {
        LockedFileSystem = lockedFileSystem;
    }
}
