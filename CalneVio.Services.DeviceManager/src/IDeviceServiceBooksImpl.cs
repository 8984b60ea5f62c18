/*
 * Stores device service books in a list-backed collection that callers fill with AddServiceBook
 * and walk with foreach, plus a plain settable property bag implementing IDeviceServiceBook.
 */
using System.Collections;
using System.Collections.Generic;
using CalneVio.Services.Device.HandheldAgent;

namespace CalneVio.Services.DeviceManager
{
    public class IDeviceServiceBooksImpl : IDeviceServiceBooks, IEnumerable<IDeviceServiceBook>
    {
        /// <summary>
        /// Keeps entries in insertion order. List.Add does no checking, so null and duplicate books
        /// are stored as given.
        /// </summary>
        List<IDeviceServiceBook> m_listServicebook = new List<IDeviceServiceBook>();
        public void AddServiceBook(IDeviceServiceBook serviceBook)
        {
            m_listServicebook.Add(serviceBook);
        }

        public IEnumerator<IDeviceServiceBook> GetEnumerator()
        {
            // Calling AddServiceBook while this enumerator is in use makes the list's next
            // MoveNext throw InvalidOperationException.
            return m_listServicebook.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Delegates to the generic version, so both enumerators yield the same sequence.
            return GetEnumerator();
        }
    }
    public class DeviceServiceBooksImpl : IDeviceServiceBook
    {
        public string Cid { get; set; }
        public byte[] Data { get; set; }
        public string DataSourceId { get; set; }
        public uint? EncryptionType { get; set; }
        public string Name { get; set; }
        public uint? ServiceId { get; set; }
        public string Uid { get; set; }
        public uint? UserId { get; set; }
    }
}
