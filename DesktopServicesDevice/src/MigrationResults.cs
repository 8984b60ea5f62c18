/*
 * Pairs the database migration results with the file migration results as one IMigrationResults.
 * Both are stored as given by the constructor, without checks, and handed back unchanged by the
 * two read-only properties, so a null passed in is returned as null.
 */
using CalneVio.Services.Device.BackupRestore;


/// <summary>
/// Summary description for MigrationResults.
/// </summary>
internal class MigrationResults : IMigrationResults
{
	#region Data Members
    private IDatabaseMigrationResults m_databaseResult;
    private IMediaCardBackupRestoreResults m_fileResult;
    #endregion

    #region Constructors

    public MigrationResults(IDatabaseMigrationResults databaseResult, IMediaCardBackupRestoreResults fileResult)
    {
        m_databaseResult = databaseResult;
        m_fileResult = fileResult;
    }
	#endregion

    #region Migration Results Members
    public virtual IDatabaseMigrationResults DatabaseMigratonResults
    {
        get
        {
            return m_databaseResult;
        }
    }
    public virtual IMediaCardBackupRestoreResults FileMigratonResults
    {
        get {
            return m_fileResult;
           }
    }
    #endregion

}
