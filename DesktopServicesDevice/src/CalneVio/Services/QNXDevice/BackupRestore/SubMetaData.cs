/*
 * Holds the identifier, name, file size and count of one metadata entry that a restore step reads.
 * Each property is a plain get/set over its field with no checks, so values stay null or 0 until
 * assigned.
 */
using System;
using System.Xml.Serialization;


namespace CalneVio.Services.QNXDevice.BackupRestore
{
    using CalneVio.Services.Logging;

    /// <summary>
    /// Allows restoration process to access individual metadata for file or database restoration
    /// </summary>
    public class SubMetaData
    {
        #region Member Data
        private string m_id;
        private string m_name;
        private UInt64 m_filesize;
        private UInt64 m_count;
        #endregion


        #region Public Properties

        public string _id
        {
            set { m_id = value; }
            get { return m_id; }
        }

        public string _name
        {
            set { m_name = value; }
            get { return m_name; }
        }

        /// <summary>
        /// Unsigned 64-bit, so sizes above 4 GB fit and negative values cannot be stored.
        /// </summary>
        public UInt64 _filesize
        {
            set { m_filesize = value; }
            get { return m_filesize; }
        }

        public UInt64 _count
        {
            set { m_count = value; }
            get { return m_count; }
        }
        #endregion
    }
}
