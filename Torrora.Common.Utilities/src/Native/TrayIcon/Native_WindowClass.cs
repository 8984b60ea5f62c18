/*
 * Window-class registration data and the window procedure signature, laid out in field order for
 * marshalling to native code.
 */
using System;
using System.Runtime.InteropServices;

namespace Torrora.Common.Utilities.Native.TrayIcon
{
    public struct WindowClass
    {
        public uint style;
        /// <summary>
        /// Marshalled as a function pointer; the delegate must stay referenced for as long as
        /// native code may call it, or the garbage collector can reclaim it.
        /// </summary>
        public WindowProcedureHandler lpfnWndProc;
        public int cbClsExtra;
        public int cbWndExtra;
        public IntPtr hInstance;
        public IntPtr hIcon;
        public IntPtr hCursor;
        public IntPtr hbrBackground;
        /// <summary>
        /// Passed as a pointer to null-terminated UTF-16 text.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpszMenuName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpszClassName;
    }
    public delegate Int64 WindowProcedureHandler(IntPtr hwnd, uint uMsg, uint wparam, uint lparam);
}
