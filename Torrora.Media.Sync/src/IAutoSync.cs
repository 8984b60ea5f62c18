/*
 * Declares the auto-sync contract: two notification events, plus start, reset and dispose
 * operations, where start receives the services to auto-sync.
 */
using System;
using System.Collections.Generic;

namespace Torrora.Media.Sync
{
    public interface IAutoSync
    {
        event EventHandler AutoSyncConfirm;
        event EventHandler AutoSyncOverflow;

        void StartAutoSync(bool settingEnabled, bool autoSyncConfirmed,
            List<ISyncService> servicesForAutoSync);
        void Dispose();
        void Reset(bool isWelcomeRequired);
    }
}
