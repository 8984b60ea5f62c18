/*
 * Hands out new record uids above the largest seen so far.
 */
using System;
using CalneVio.Services.Device.DatabaseAPI;

namespace CalneVio.CertSync
{
    public unsafe partial class DeviceDbAccess
    {
        /// <summary>
        /// A uid above the largest read from the device that no record uses.
        /// </summary>
        protected UniqueId GenerateRecordUid()
        {
            // Zero means unseeded; the records are scanned for their largest uid only then.
            if (m_lMaxRecordUidOnDevice == 0 && m_records != null)
            {
                foreach (DeviceDbRecordAccess record in m_records)
                {
                    m_lMaxRecordUidOnDevice = Math.Max(m_lMaxRecordUidOnDevice, (int)record.Uid.GetValueAsLong());
                }
            }
            // Records 3 and 7 give 8, skipping any uid RecordUidExists reports.
            do
            {
                m_lMaxRecordUidOnDevice++;
            }
            while (RecordUidExists(m_lMaxRecordUidOnDevice));
            return new UniqueId(m_lMaxRecordUidOnDevice);
        }
    }
}
