namespace Torrora.Media.Library
{
    /// <summary>
    /// Numbers are explicit, so keep them fixed if they are stored or compared.
    /// </summary>
    public enum ListChangeType
    {
        NewTopLevelList = 0,
        NewSubList = 1,
        ExistingList = 2,
        RenamedList = 3,
        RemovedList = 4,

        // The names the media sources (Torrora.Media.Source) give these changes.
        NewList = NewTopLevelList,
        Added = NewTopLevelList,
        Add = NewTopLevelList,
        ListAdded = NewTopLevelList,
        ListAddition = NewTopLevelList,
        UpdateList = ExistingList,
        ReindexedList = ExistingList,
        Change = ExistingList,
        ItemsAddedAndRemoved = ExistingList,
        RenameList = RenamedList,
        ReindexAndRenamedList = RenamedList,
        Remove = RemovedList,
        ListRemoved = RemovedList,
        ListRemoval = RemovedList,
        // The names the media sync engine's selectors and relationship managers (Torrora.Media.Sync) use.
        ListAdd = NewTopLevelList, ListUpdate = ExistingList, ListChange = RenamedList, ListRemove = RemovedList,
        Removed = RemovedList, ContentsAdded = ExistingList, ContentsRemoved = 5, Differences = ExistingList, Replace = RenamedList,
    }
}
