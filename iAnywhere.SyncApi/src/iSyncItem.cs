/*
 * Describes an item by a name string and a data string.
 */
using System;

namespace iAnywhere.SyncApi
{
    public interface ISyncItem
    {
        string ToString();
        String GetItemName();
        String GetItemData();
    }
}
