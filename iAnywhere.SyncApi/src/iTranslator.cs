/*
 * Describes a translator by its names, id, type and attributes, and lists its applications by
 * SyncAppType or by app id. It reads, adds, updates and deletes application records addressed by
 * an Int32 app type and a string record id.
 */
using System;
using NorriRix;

namespace iAnywhere.SyncApi
{
    public interface ITranslator
    {       
        string ToString();

        String GetShortName();
        String GetDisplayName();
        String GetName();
        Int32 GetID();
        Int32 GetTranType();
        String GetDescription();
        Int32 GetTransAttribute();

        bool SupportsPhotoSync();

        TranslatorApp GetApp(SyncAppType syncAppType);
        TranslatorApp GetAppFromId(Int32 nAppId);

        Int32 GetAppCount();
        Boolean IsAppSupported(SyncAppType syncAppType);

        /// <summary>
        /// Record ids come either as an untyped Object or one at a time by index, with a separate
        /// count.
        /// </summary>
        Object GetApplicationRecordIDs(Int32 nAppType);

        Int32 GetApplicationRecordIdCount(Int32 nAppType);
        String GetApplicationRecordIdAt(Int32 nAppType, Int32 index);

        String GetApplicationRecord(Int32 nAppType, String sRecordID);
        /// <summary>
        /// AddApplicationRecord returns a string, while update and delete return nothing.
        /// </summary>
        String AddApplicationRecord(Int32 nAppType, String sRecord);

        void DeleteApplicationRecord(Int32 nAppType, String sRecordId);
        void UpdateApplicationRecord(Int32 nAppType, String sRecordId, String sRecord);

    }
}
