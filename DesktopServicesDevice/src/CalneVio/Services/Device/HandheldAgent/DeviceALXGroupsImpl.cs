using System.Collections.Generic;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// Describes ALX (package) list on GallaVia Handheld(BIP format).  On devices without a packaging abstraction
    /// format such as ALX or BIP, properties relating to ALX will return null and ALX count will be zero.
    /// </summary>
    internal unsafe partial class DeviceALXGroupsImpl : IDeviceALXGroups
    {
        /// <summary>
        /// The list is handed out as-is; a null list makes enumeration throw.
        /// </summary>
        List<IDeviceALXGroup> m_listALXGroup;

        #region IEnumerable<IDeviceALXGroup> Members

        public virtual IEnumerator<IDeviceALXGroup> GetEnumerator()
        {
            IEnumerator<IDeviceALXGroup> ALXGroups = m_listALXGroup.GetEnumerator();
            return ALXGroups;
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumeration reuses the generic enumerator over the same list.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            System.Collections.IEnumerator ALXGroups = GetEnumerator();
            return ALXGroups;
        }

        #endregion

    }
}
