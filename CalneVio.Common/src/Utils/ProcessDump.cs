/*
 * Writes a minidump of the current process into a file through the dbghelp MiniDumpWriteDump call.
 * The dump includes data segments, handle data and thread information. It also carries the
 * exception being handled on the calling thread, when there is one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace CalneVio.Common.Utils
{
    /// <summary>
    /// Writes a minidump of the running process (for crash reports).
    /// </summary>
    public static class ProcessDump
    {
        private const int MiniDumpNormal = 0x00000000;
        private const int MiniDumpWithDataSegs = 0x00000001;
        private const int MiniDumpWithHandleData = 0x00000004;
        private const int MiniDumpWithThreadInfo = 0x00001000;

        /// <summary>
        /// Mirrors the native exception-information structure that is passed by reference; Pack = 4
        /// sets the alignment of its fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MINIDUMP_EXCEPTION_INFORMATION
        {
            public uint ThreadId;
            /// <summary>
            /// Filled from Marshal.GetExceptionPointers, which is zero when no exception is being
            /// handled.
            /// </summary>
            public IntPtr ExceptionPointers;
            public int ClientPointers;
        }

        /// <summary>
        /// SetLastError lets a caller read the Win32 error through Marshal.GetLastWin32Error after
        /// a false return.
        /// </summary>
        [DllImport("dbghelp.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, Microsoft.Win32.SafeHandles.SafeFileHandle hFile, int dumpType, ref MINIDUMP_EXCEPTION_INFORMATION exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        /// <summary>
        /// Writes the dump to the file (replacing it); with the exception being handled, if any.
        /// Returns whether the dump was written.
        /// </summary>
        public static bool WriteMiniDump(string fileName)
        {
            // FileMode.Create replaces an existing file. If the file cannot be created, the
            // constructor throws instead of the method returning false.
            using (var file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
            using (Process process = Process.GetCurrentProcess())
            {
                var exceptionInfo = new MINIDUMP_EXCEPTION_INFORMATION
                {
                    ThreadId = GetCurrentThreadId(),
                    ExceptionPointers = Marshal.GetExceptionPointers(),
                    ClientPointers = 0
                };
                // Only the native call's result decides the return value; the using blocks release
                // the file and the process object after the call.
                return MiniDumpWriteDump(process.Handle, (uint)process.Id, file.SafeFileHandle,
                    MiniDumpWithDataSegs | MiniDumpWithHandleData | MiniDumpWithThreadInfo,
                    ref exceptionInfo, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
