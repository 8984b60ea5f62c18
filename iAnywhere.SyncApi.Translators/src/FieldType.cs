/*
 * Lists the data kinds a field can hold; Unknown is 0 and the rest count up from 1, so Binary is
 * 9.
 */
using System;
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Translators
{
    /// <summary>
    /// Enumarable for field types
    /// </summary>
    [ComVisible(false)]
    public enum FieldType
    {
        Unknown = 0, 
        FixedPt,
        Float,
        Bool,
        String,
        Date,
        Time,
        DateTime,
        TimeSpan,
        Binary,
    }
}
