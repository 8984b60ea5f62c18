namespace CalneVio.Common.Events
{
    /// <summary>
    /// Delegate passed to each attached PreNotifier and PostNotifier event
    /// </summary>
    public delegate void EventNotifierContinueDelegate();
}
