/*
 * Converts a native database record, reached through a raw pointer, into a managed IDatabaseRecord
 * made by DatabaseFactory. getManagedRecord copies the handle, uid, version and flags. It then
 * walks the native field chain, copying each field's bytes into the managed record with
 * Marshal.Copy.
 */
using System;
using System.Runtime.InteropServices;


using CalneVio.Services.Device.DatabaseAPI;

namespace CalneVio.CertSync
{
    public partial class DbAccessHelper
    {
        public unsafe static IDatabaseRecord getManagedRecord(DatabaseRecord* fromRecord)
        {
            IDatabaseRecord ret = null;
            ret = DatabaseFactory.CreateRecord();

            // A null pointer still yields a fresh, empty record, never null.
            if (fromRecord != null)
            {
                DatabaseRecord* cppRecord = fromRecord;
                ret.Handle = new RecordHandle(cppRecord->handle);
                ret.Uid = new UniqueId(cppRecord->uid);
                ret.Version = new DatabaseVersion(cppRecord->version);
                ret.Dirty = cppRecord->boDirty;
                ret.NonCP1252 = cppRecord->boNonCP1252;

                DatabaseRecordField* cppField = null;
                // The walk starts from the field that FindField(255) returns and follows GetNext
                // until it reaches null.
                cppField = cppRecord->FindField(255);
                while (cppField != null)
                {
                    int copyLen = cppField->length;
                    // Zero-length fields are skipped, so they never reach the managed record.
                    if (copyLen > 0)
                    {
                        byte[] data = new byte[copyLen];
                        IntPtr nPtr = new IntPtr(cppField->GetData(0));
                        Marshal.Copy(nPtr, data, 0, copyLen);
                        FieldTag tag = new FieldTag(cppField->tag);
                        ret.AddField(tag, data);
                    }
                    cppField = cppField->GetNext();
                }
            }

            return ret;
        }
    }
}
