namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A shortcut for delegate of message flow Cancel method
    /// </summary>
    public delegate void CancelDelegate();
}
