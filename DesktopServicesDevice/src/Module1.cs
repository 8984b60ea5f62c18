/*
 * Declares process-wide static state for progress tracking, retries and fiber data, along with
 * Win32 entry points for window class names, device-change notifications, waiting on pending
 * device installs, and opening and closing handles.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

internal static unsafe partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address for its lifetime, so unsafe
    /// code can take its address with &amp; and the pointer stays valid.
    /// </summary>
    [FixedAddressValueType]
    internal static int ProgressIndex;

    [FixedAddressValueType]
    internal static b.Progress.State CurrentProgress;

    [FixedAddressValueType]
    internal static bool IsInitialized;

    [FixedAddressValueType]
    internal static b.Progress.State NextProgress;

    [FixedAddressValueType]
    internal static int RetryCount;

    [FixedAddressValueType]
    internal static b.Progress.State LastProgress;

    [FixedAddressValueType]
    internal static b.Progress.State FinalProgress;

    /// <summary>
    /// Untyped pointer; nothing here allocates or frees what it points to.
    /// </summary>
    [FixedAddressValueType]
    internal static void* FiberData;

    [FixedAddressValueType]
    internal static int FiberCount;

    /// <summary>
    /// Returns the number of characters copied, or 0 on failure, with the error code readable
    /// through Marshal.GetLastWin32Error because SetLastError is set.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

    /// <summary>
    /// Blocks until no device install events are pending or the timeout in milliseconds elapses,
    /// and the return value tells which happened.
    /// </summary>
    [DllImport("cfgmgr32.dll", EntryPoint = "CMP_WaitNoPendingInstallEvents", CharSet = CharSet.Auto)]
    public static extern uint CMP_WaitNoPendingInstallEvents(uint timeout);

    [DllImport("user32.dll", EntryPoint = "UnregisterDeviceNotification", CharSet = CharSet.Auto)]
    public static extern uint UnregisterDeviceNotification(IntPtr hHandle);

    [DllImport("kernel32", EntryPoint = "CloseHandle", SetLastError = true)]
    public static extern bool CloseHandle(IntPtr hObject);

    /// <summary>
    /// Flags selects whether hRecipient is a window or a service handle, and the returned handle is
    /// released with UnregisterDeviceNotification.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotification", CharSet = CharSet.Auto)]
    public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, uint Flags);

    /// <summary>
    /// On failure this returns INVALID_HANDLE_VALUE, which is -1 rather than zero, and a valid
    /// handle is released with CloseHandle.
    /// </summary>
    [DllImport("kernel32", EntryPoint = "CreateFile", SetLastError = true)]
    public static extern IntPtr CreateFile(string FileName, uint DesiredAccess, uint ShareMode, uint SecurityAttributes, uint CreationDisposition, uint FlagsAndAttributes, int hTemplateFile);
}
