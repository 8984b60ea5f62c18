/*
 * Converts managed device records into native records for the engine and frees them again. Single
 * records are created by the native utilities and filled field by field. Arrays are a block of
 * pointers from the unmanaged heap, and releaseNativeRecords frees both the records and the block.
 */
using System;
using System.Runtime.InteropServices;
using CalneVio.Services.Device.DatabaseAPI;

namespace CalneVio.CertSync
{
    /// <summary>
    /// Managed records to native ones for the engine; the caller releases what it gets.
    /// </summary>
    public partial class DbAccessHelper
    {
        public unsafe static DatabaseRecord* getNativeRecord(IDatabaseRecord fromRecord)
        {
            DatabaseRecord* cppRecord = NativeDevice.Utilities.CreateRecord();
            // Uid is narrowed to int, handle to short and version to byte, and the two flags
            // become the bytes 1 or 0.
            cppRecord->uid = (int)fromRecord.Uid.GetValueAsLong();
            cppRecord->handle = fromRecord.Handle.GetValueAsShort();
            cppRecord->version = fromRecord.Version.GetValueAsByte();
            cppRecord->dirty = fromRecord.Dirty ? (byte)1 : (byte)0;
            cppRecord->nonCP1252 = fromRecord.NonCP1252 ? (byte)1 : (byte)0;
            foreach (IDatabaseRecordField field in fromRecord)
            {
                // Fields are added in the record's enumeration order, each under its tag byte.
                NativeDevice.Utilities.AddField(&cppRecord->container, field.Tag.GetValueAsByte(), field.Data);
            }
            return cppRecord;
        }

        public unsafe static DatabaseRecord** getNativeRecord(IDatabaseRecord[] fromRecords)
        {
            // Allocates room for at least one pointer even for an empty array, so the allocation
            // is never zero bytes; e.g. 3 records in a 64-bit process take 24 bytes.
            DatabaseRecord** cppRecords = (DatabaseRecord**)Marshal.AllocHGlobal(IntPtr.Size * Math.Max(1, fromRecords.Length));
            for (int i = 0; i < fromRecords.Length; i++)
            {
                cppRecords[i] = getNativeRecord(fromRecords[i]);
            }
            return cppRecords;
        }

        public unsafe static void releaseNativeRecords(DatabaseRecord** cppRecords, int count)
        {
            for (int i = 0; i < count; i++)
            {
                NativeDevice.Utilities.ReleaseRecord(cppRecords[i]);
            }
            Marshal.FreeHGlobal((IntPtr)cppRecords);
        }

        /// <summary>The managed copy of an engine's answer; the answer and the record it was made from are released.</summary>
        internal unsafe static IDatabaseRecord takeManagedRecord(DatabaseRecord* answer, DatabaseRecord* fromRecord)
        {
            IDatabaseRecord managed = getManagedRecord(answer);
            NativeDevice.Utilities.ReleaseRecord(answer);
            NativeDevice.Utilities.ReleaseRecord(fromRecord);
            return managed;
        }
    }
}
