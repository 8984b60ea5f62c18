/*
 * Describes one filterable field by its string id, field type, flags and default status.
 */
using System;
using NorriRix;

namespace iAnywhere.SyncApi.General
{
    public interface IFilterField
    {
        string ToString();

        String GetId();

        FilterField.eFieldType GetFieldType();

        Boolean IsDefaultField { get; }

        Int32 GetFlags();
    }
}
