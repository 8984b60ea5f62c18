using CalneVio.Services.Device.DatabaseAPI;

namespace CalneVio.DataSync
{
    public partial class DeviceDbAccess
    {
        /// <summary>The smallest uid no record read from the database uses.</summary>
        protected UniqueId GenerateRecordUid()
        {
            int uid = 1;
            while ( RecordUidExists( uid ) )
            {
                uid++;
            }
            return new UniqueId( (uint)uid );
        }
    }

    public sealed partial class SyncDbInfoManager
    {
        /// <summary>
        /// The sync id of a database's service: its service id (MCID) where the device gives one,
        /// else its service name.
        /// </summary>
        private string GetSyncDbSID( IDatabaseService dbService, IDatabaseInformation dbInfo )
        {
            return string.IsNullOrEmpty( dbInfo.ServiceMCID ) ? dbInfo.ServiceName : dbInfo.ServiceMCID;
        }
    }
}
