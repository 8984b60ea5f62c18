using System;
using System.Collections.Generic;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Services.Logging;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// Creates a copy of the information about a sync database.
    /// This information is used to provide consistent view in the GUI minimizing
    /// any possible DAL contextual influences.
    /// </summary>
    internal class SyncDbInfoCache
    {
        internal SyncDbStatus DbStatus { get; private set; }

        /// <summary>
        /// List of data service names for this database. There multiple names in case of a composite service.
        /// </summary>
        internal List<String> DbServices { get; private set; }

        internal SyncDbInfoCache(SyncDbInfo syncDbInfo)
        {
            // A null database is reported as NonExistent with no services.
            DbStatus = SyncDbStatus.NonExistent;
            DbServices = null;
            
            if (syncDbInfo != null)
            {
                DbStatus = syncDbInfo.ReadOnly ? SyncDbStatus.ReadOnly : SyncDbStatus.ReadWrite;

                // A composite service lists its associated services. Otherwise the single service
                // name is used, and a null ServiceInfo throws here.
                DbServices = syncDbInfo.ServiceInfo != null && syncDbInfo.ServiceInfo.IsCompositeService ?
                    syncDbInfo.ServiceInfo.AssociatedServices : new List<string>() { syncDbInfo.ServiceInfo.ServiceName };
            }
        }
    }
}
