namespace CalneVio.Services.Tasks
{
    /// <summary>
    /// What TaskManager needs of the tasks it holds: both task generations (Task and the older TaskDeprecated, which
    /// CalneVio.DiagnosticsReport's report view model still adds) can be held, cleaned up, waited for and cancelled.
    /// </summary>
    public interface IManagedTask
    {
        bool IsEnded { get; }

        void IsEndedWait();

        void Cancel();
    }
}
