using CalneVio.Services.Device.BackupRestore;

/// <summary>
/// DatabaseMigrationResult is a concrete implementation for the
/// IDatabaseMigrationResult interface.
/// </summary>
internal class DatabaseMigrationResult : IDatabaseMigrationResult
{
    #region Data Members
    private string m_name;
    private MigrationStatus m_status;
    #endregion

    #region Constructors
    //	Summary
    //		DatabaseMigrationResult
    //
    //	Parameters
    //		name
    //			The name of the database
    //		status
    //			The status of the database migration for this particular database
    //	Return Value
    //		NONE
    public DatabaseMigrationResult(string name, string status)
    {
        m_name = name;

        // Ordinal, case-sensitive matches on the status text; any other value, including null,
        // becomes Invalid.
        if (string.Compare(status, "Complete") == 0)
        {
            m_status = MigrationStatus.DatabaseMigrationComplete;
        }
        else if (string.Compare(status, "No Data") == 0)
        {
            m_status = MigrationStatus.DatabaseMigrationNoData;
        }
        else if (string.Compare(status, "Skipped") == 0)
        {
            m_status = MigrationStatus.DatabaseMigrationSkipped;
        }
        else if (string.Compare(status, "Error") == 0)
        {
            m_status = MigrationStatus.DatabaseMigrationError;
        }
        else
        {
            m_status = MigrationStatus.DatabaseMigrationInvalid;
        }
    }
    #endregion

    #region IDatabaseMigrationResult Members

    /// <summary>
    /// refer to the IDatabaseMigartionResult interface
    /// </summary>
    public virtual string Name   //name of the Database
    {
        get { return (m_name); }
    }

    /// <summary>
    /// refer to the IDatabaseMigartionResult interface
    /// </summary>
    public virtual MigrationStatus Status
    {
        get { return (m_status); }
    }

    #endregion
}
