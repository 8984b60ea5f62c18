/*
 * Holds one item's type, name and data, set once by the internal constructor and read by COM
 * clients only through the ISyncItem getters.
 */
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISyncItem))]
    public class SyncItem : iAnywhere.SyncApi.ISyncItem
    {
        private SyncAppType m_ItemType;
        private string m_ItemName;
        private string m_ItemData;

        internal SyncItem(SyncAppType lItemType, string sItemName, string sItemData)
        {
            m_ItemType = lItemType;
            m_ItemName = sItemName;
            m_ItemData = sItemData;
        }
        /// <summary>
        /// Renders as "Name: &lt;name&gt; Value: &lt;data&gt;"; a null name or data shows as empty
        /// text, since string concatenation treats null as empty.
        /// </summary>
        public override string ToString()
        {
            return "Name: " + m_ItemName + " Value: " + m_ItemData;
        }

        public SyncAppType GetItemType()
        {
            return m_ItemType;
        }
        public string GetItemName()
        {
            return m_ItemName;

        }
        public string GetItemData()
        {
            return m_ItemData;
        }
    }
}
