/*
 * Unsafe callbacks for database summaries and records; each gets an opaque context pointer and
 * returns a one-byte bool.
 */
using System.Runtime.InteropServices;

[return: MarshalAs(UnmanagedType.U1)]
internal unsafe delegate bool handleSummaryDelegate(SUMMARY* summary, void* param);

[return: MarshalAs(UnmanagedType.U1)]
internal unsafe delegate bool handleRecordDelegate(DatabaseRecord* record, void* param, ddberror result);
