namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A shortcut for delegate of message flow Finish method
    /// wrapped for call message flow.Finish and to a necessary
    /// additional actions.
    /// </summary>
    /// <returns>Value of a message flow Finish call.</returns>
    public delegate bool FinishDelegate();
}
