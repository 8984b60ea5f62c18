/*
 * Manages an ordered, enumerable list of filters addressed by Int32 index, with edits returning
 * Boolean results and custom filter names listed as strings.
 */
using System;
using System.Collections.Generic;
using NorriRix;

namespace iAnywhere.SyncApi.Contracts
{
    public interface IFilterList : System.Collections.IEnumerable
    {
        /// <summary>
        /// AddFilter returns an Int32, while the other edits return only Boolean flags.
        /// </summary>
        Int32 AddFilter(Filter newFilter); 

        Filter GetFilterAtIndex(Int32 filterIndex);

        Boolean ModifyFilter(Int32 filterIndex, Filter modifiedFilter);
        Boolean DeleteFilter(Int32 filterIndex);
        Boolean InsertFilter(Int32 filterIndex, Filter newFilter);

        bool Save();
        bool RemapFilters(bool bUseDefaultApp);
        int Count { get; }

        List<String> ListCustomFilters();
    }
}
