/*
 * Exposes a list of service book wrappers as an enumerable. The generic and non-generic
 * enumerators both come from m_listServicebook in list order, and that list must be non-null
 * before enumeration.
 */
using System.Collections.Generic;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// Describes a list of service books.
    /// </summary>
    internal unsafe partial class DeviceServiceBooksImpl : IDeviceServiceBooks
    {
        List<IDeviceServiceBook> m_listServicebook;

        #region IEnumerable<IDeviceServiceBook> Members

        public virtual IEnumerator<IDeviceServiceBook> GetEnumerator()
        {
            IEnumerator<IDeviceServiceBook> servicebooks = m_listServicebook.GetEnumerator();
            return servicebooks;
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Delegates to the generic enumerator, so both forms yield the same items.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            System.Collections.IEnumerator servicebooks = GetEnumerator();
            return servicebooks;
        }

        #endregion
    }
}
