/*
 * Describes a field by id, name, Int32 type and flags; only DisplayOrder is writable.
 */
using System;
using NorriRix;

namespace iAnywhere.SyncApi
{
    public interface IField
    {
        string Id { get; }
        String Name { get; }
        int Type { get; }
        int Flags { get; }
        int DisplayOrder { get; set; }
    }
}
