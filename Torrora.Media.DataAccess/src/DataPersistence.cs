/*
 * Routes reads and writes for each kind of info to its own adapter, looked up by InfoType. The
 * constructor fills the adapter table for every enum value, so each method simply indexes it.
 * Connection strings are set per adapter, and disposing this object disposes every adapter it
 * holds.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Media.Transport.Commands;

// ReSharper disable once CheckNamespace
namespace Torrora.Media.DataAccess
{
    public class DataPersistence : DisposableBase, IDataPersistence
    {
        #region Member Variables

        private IDictionary<InfoType,IInfoAdapter> _adapters;

        #endregion

        #region Constructors

        public DataPersistence(IInfoAdapterFactory infoAdapterFactory)
        {
            _adapters = new Dictionary<InfoType, IInfoAdapter>();

            // Creates one adapter per defined InfoType. A value cast from outside the enum fails
            // the later lookups with KeyNotFoundException.
            foreach (InfoType type in Enum.GetValues(typeof(InfoType)))
            {
                _adapters.Add(type, infoAdapterFactory.GetInfoAdapter(type));
            }
        }

        #endregion

        #region Public Methods & Properties

        public void SetConnectionString(InfoType infoType, string connectionString)
        {
            _adapters[infoType].ConnectionString = connectionString;
        }

        public DataSetInfo Read(InfoType infoType)
        {
            return _adapters[infoType].Read();
        }

        public void Commit(InfoType infoType, DataSetInfo dataSet)
        {
            _adapters[infoType].Write(dataSet);
        }

        /// <summary>
        /// Commit writes at once; this instead returns the adapter's deferred write as a command to
        /// run later.
        /// </summary>
        public DataCommand GetCommitCommand(InfoType infoType, DataSetInfo dataSet)
        {
            return _adapters[infoType].GetDeferredWrite(dataSet);
        }

        #endregion

        #region Overridden Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Adapters are released only when disposing is true, before the base class
                // finishes its own disposal.
                foreach (var adapter in _adapters.Values)
                {
                    adapter.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
