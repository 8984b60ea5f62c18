// Engine dialog ids and status-window values the event listener reads, and the log level name
// ActiveProfile and Manager use; no file declares them.
namespace iAnywhere.SyncApi
{
    /// <summary>Dialog ids the engine sends with OnShowDialog (the DisplayManager ids in XCPCConstants).</summary>
    internal enum SyncDialog
    {
        FullSyncEvent = XCPCConstants.IDD_UI_FullSyncDelConfirm,
        BeginConflictEvent = XCPCConstants.ConflictID,
        SyncPreviewEvent = XCPCConstants.PreviewID,
        BeginDeleteConfirmEvent = XCPCConstants.DeleteConfirmID,
    }

    /// <summary>Parts of the status window info that an update carries (IRStatusWndInfo.StatusInfoMask).</summary>
    [System.Flags]
    internal enum StatusMask
    {
        Progress = 1,
        Text = 2,
    }

    /// <summary>State bits of the status window (IRStatusWndInfo.StatusWndState).</summary>
    [System.Flags]
    internal enum StatusWndState
    {
        Error = 1,
    }

    /// <summary>Value written to IRStatusWndInfo.Cancelled to stop the sync.</summary>
    internal enum StatusWndCancel
    {
        Cancel = 1,
    }

    /// <summary>Log level of the messages that every build writes.</summary>
    internal enum SyncLogLevel
    {
        Release = General.SyncLog.SyncLogLevel.LogLevelUser,
    }
}
