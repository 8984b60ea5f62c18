namespace CalneVio.Shell.ViewModel
{
    using CalneVio.Services.Device;

    /// <summary>
    /// Device operation delegate
    /// </summary>
    /// <param name="device">Device that contains the task</param>
    /// <param name="token">To be sent to the UI</param>
    public delegate void DeviceTaskOperation(IDevice device, object token);

    /// <summary>
    /// Answers a prompt can return; callers compare by name, not by value.
    /// </summary>
    public enum PromptResult
    {
        Ok,
        Cancel,
        Yes,
        No,
        Retry,
        Update,
        Close,
    }

    /// <summary>
    /// The values are not single bits: UnlockOnDevice equals LastTry combined with Wipe, so test it
    /// by equality rather than with HasFlag.
    /// </summary>
    [System.Flags]
    public enum PasswordState
    {
        Ok = 0x0,
        LastTry = 0x1,
        Wipe = 0x2,
        UnlockOnDevice = 0x3
};
}
