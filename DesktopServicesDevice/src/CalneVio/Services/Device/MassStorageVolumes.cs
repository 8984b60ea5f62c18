/*
 * Holds a device's volumes in insertion order. The device side changes the list through the
 * internal Add and Remove, and callers look volumes up by type or enumerate them. Add, Remove,
 * GetVolume and HasVolume each run under m_lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using CalneVio.Services.Device.Storage;

namespace CalneVio.Services.Device
{
    /// <summary>
    /// Collection of the mass storage volumes of a device
    /// </summary>
    public class MassStorageVolumes : IMassStorageVolumes
    {
        //------------------------------------------------------------
        //Constructors

        #region constructors

        public MassStorageVolumes()
        {
            m_lock = new object();
            // Starts empty, so GetVolume returns null and HasVolume false until a volume is added.
            m_volumes = new List<IMassStorageVolume>();
        }

        #endregion

        //------------------------------------------------------------
        //Member methods

        #region public methods

        public virtual IEnumerator<IMassStorageVolume> GetEnumerator()
        {
            // Hands out the list's own enumerator. A List enumerator throws
            // InvalidOperationException if Add or Remove changes the list during enumeration.
            return m_volumes.GetEnumerator();
        }

        /// <summary>
        /// Returns the first volume in insertion order whose Type matches, or null when there is
        /// none.
        /// </summary>
        public virtual IMassStorageVolume GetVolume(MassStorageVolumeType type)
        {
            IMassStorageVolume volume = null;

            lock (m_lock)
            {
                foreach (IMassStorageVolume item in m_volumes)
                {
                    volume = item;

                    if (volume.Type == type)
                    {
                        return volume;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as GetVolume, but it only reports whether a match exists.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool HasVolume(MassStorageVolumeType type)
        {
            IMassStorageVolume volume = null;

            lock (m_lock)
            {
                foreach (IMassStorageVolume item in m_volumes)
                {
                    volume = item;

                    if (volume.Type == type)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public virtual Int32 Count
        {
            get { return m_volumes.Count;  }
        }

        #endregion

        //------------------------------------------------------------
        //Explicit interface implementation

        #region explicit interface implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        //------------------------------------------------------------
        //Internal methods

        #region internal methods

        internal void Add(IMassStorageVolume volume)
        {
            // Duplicates are not checked, so the same volume can be stored twice.
            lock (m_lock)
            {
                m_volumes.Add(volume);
            }
        }

        /// <summary>
        /// List.Remove drops only the first equal entry and does nothing if the volume is absent.
        /// </summary>
        internal void Remove(IMassStorageVolume volume)
        {
            lock (m_lock)
            {
                m_volumes.Remove(volume);
            }
        }

        #endregion

        //------------------------------------------------------------
        //Member variables

        private List<IMassStorageVolume> m_volumes;
        private object m_lock;
    }
}
