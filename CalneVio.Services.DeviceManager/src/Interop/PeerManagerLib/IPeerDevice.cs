/*
 * Declares a COM-imported interface with three read-only properties; TypeIdentifier with the Guid
 * lets the runtime treat it as equivalent to same-Guid declarations elsewhere.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Permissions;
namespace Interop.PeerManagerLib {
    [Guid("1CF9DC58-19D0-4E6C-8581-BB21F0966735")]
    [TypeIdentifier]
    [ComImport]
    public interface IPeerDevice {
        string pin {
            // The returned BSTR is marshaled into a managed string.
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
        }
        string FriendlyName {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(8)]
            get;
        }
        int HardwareId {
            [DispId(9)]
            get;
        }
    }
}
