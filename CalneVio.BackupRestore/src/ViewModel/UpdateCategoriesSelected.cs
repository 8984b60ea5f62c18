namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Event handler for setting if the items in a category list are selected or  not.
    /// </summary>
    /// <param name="selected">Indicates if all items should be selected or not.</param>
    public delegate void UpdateCategoriesSelected(bool selected);
}
