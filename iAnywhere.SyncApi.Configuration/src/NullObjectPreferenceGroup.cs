/*
 * A placeholder preference group where each override writes an error-severity message to the
 * shared sync log instead of acting, so saves and cancels change nothing.
 */
namespace iAnywhere.SyncApi.Configuration
{
    public class NullObjectPreferenceGroup : PreferenceGroupComponent
    {
        public NullObjectPreferenceGroup()
        {
        }

	    public override object GetDataProvider()
        {
            SyncObject.Instance.SyncLog.LogMessage(
                (uint)SyncSeverity.Error, 
                "NullObjectPreferenceGroup: Warning: GetDataProvider() called on NullObjectPreferenceGroup");
            // Callers receive null instead of a data provider and must handle it before binding or
            // reading values.
            return null;
        }

        public override void SavePreferenceGroup()
        {
            SyncObject.Instance.SyncLog.LogMessage(
                (uint)SyncSeverity.Error,
                "NullObjectPreferenceGroup: Warning: SavePreferenceGroup() called on NullObjectPreferenceGroup");
        }

        /// <summary>
        /// Only logs, so no pending changes are discarded.
        /// </summary>
        public override void CancelPreferenceGroupChanges()
        {
            SyncObject.Instance.SyncLog.LogMessage(
                (uint)SyncSeverity.Error,
                "NullObjectPreferenceGroup: Warning: CancelPreferenceGroupChanges() called on NullObjectPreferenceGroup");
        }
    }
}
