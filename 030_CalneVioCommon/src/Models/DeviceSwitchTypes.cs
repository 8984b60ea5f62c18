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
        SelectSource
    }
}
