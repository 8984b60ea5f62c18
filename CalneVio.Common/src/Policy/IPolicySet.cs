/*
 * Reads policy values keyed by PolicyItem, returning value types as nullable and text as string.
 */
namespace CalneVio.Common.Policy
{
    using System;

    public interface IPolicySet
    {
        Nullable<T> GetValue<T>( PolicyItem item ) where T : struct;

        string GetValue( PolicyItem item );

        Nullable<bool> GetBoolValue( PolicyItem item );
    }
}
