namespace CalneVio.Common.Models
{
    /// <summary>
    /// Whether a device switch step is the backup side or the restore side.
    /// </summary>
    public enum DeviceSwitchOperationSubType
    {
        Backup,
        Restore,
    }

    public enum DeviceSwitchParticipantRole
    {
        Coordinator,
        OperationMember,
    }

    public enum DeviceSwitchPreflightCheckStage
    {
        SelectDestination,
        SelectSource,
        // Names the callers use (CalneVio.BackupRestore): the collect stage reads the new device, the reboot-and-restore stage the old.
        CollectDataStage = SelectDestination,
        RebootAndRestoreDataStage = SelectSource
    }
}
