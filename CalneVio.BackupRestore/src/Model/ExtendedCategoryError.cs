/*
 * Six category error cases: binaries, missing Bbid on either device, and workspace problems.
 */
namespace CalneVio.BackupRestore.Model
{
    public enum ExtendedCategoryError
    {
        BinariesNotInBackup, NoBbidOnSource, NoBbidOnDestination,
        NoWorkspaceSource, NoWorkspaceDestination, WorkspaceMismatch
    }
}
