namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Helper to encapsulate update filters.
    /// </summary>
    public delegate bool SyncRelationshipUpdateFilter(SyncRelationship potentialUpdateTarget);
}
