namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A shortcut for delegate of message flow Next method
    /// </summary>
    public delegate void NextDelegate();
}
