using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Encapsulates a shell interface ID list (PIDL) handle.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    public sealed class ShellInterfaceIdListSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShellInterfaceIdListSafeHandle"/> class.
        /// </summary>
        public ShellInterfaceIdListSafeHandle()
            : base(true)
        {
        }

        [DllImport("shell32.dll")]
        internal static extern void ILFree(IntPtr pv);

        /// <summary>
        /// Declared as a constrained execution region so the PIDL is freed even during thread abort
        /// or AppDomain unload.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            // The shell allocates PIDLs that must be released through ILFree; returning true
            // reports the release as always successful.
            ILFree(handle);

            return true;
        }
    }
}
