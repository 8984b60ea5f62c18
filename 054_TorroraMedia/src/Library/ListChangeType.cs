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
    }
}
