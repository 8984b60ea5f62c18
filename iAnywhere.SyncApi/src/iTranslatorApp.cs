/*
 * Describes one translator application by id, SyncAppType, display name and configurability.
 */
using System;

namespace iAnywhere.SyncApi
{
    public interface ITranslatorApp
    {
        Int32 GetAppID();
        SyncAppType GetAppType();
        String GetDisplayname();
        Boolean IsDataSourceConfigurable();
    }
}
