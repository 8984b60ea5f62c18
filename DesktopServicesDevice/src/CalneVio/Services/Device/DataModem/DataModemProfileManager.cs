/*
 * Exposes a static ProfilesChanged event that subscribers can attach to.
 */
using System;

namespace CalneVio.Services.Device.DataModem
{
    public static partial class DataModemProfileManager
    {
        #region Events
        public static event EventHandler ProfilesChanged;
        #endregion
    }
}
