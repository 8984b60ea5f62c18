/*
 * Exposes a list of module wrappers as an enumerable. Both the generic and the non-generic
 * enumerators come from the same list, so order follows list order. m_listModule must be set
 * before enumerating.
 */
using System.Collections.Generic;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// Describes a list of modules on the device.
    /// </summary>
    internal unsafe partial class DeviceModulesImpl : IDeviceModules
    {
        List<IDeviceModule> m_listModule;

        #region IEnumerable<IDeviceModule> Members

        public virtual IEnumerator<IDeviceModule> GetEnumerator()
        {
            IEnumerator<IDeviceModule> modules = m_listModule.GetEnumerator();
            return modules;
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator delegates to the generic one, so both yield the same
        /// sequence.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            System.Collections.IEnumerator modules = GetEnumerator();
            return modules;
        }

        #endregion

    }
}
