namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Event handler for updating view contexts from a category update change.
    /// </summary>
    public delegate void UpdateCategory();
}
