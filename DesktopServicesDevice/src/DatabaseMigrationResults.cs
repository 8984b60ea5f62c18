using System.Collections.Generic;
using CalneVio.Services.Device.BackupRestore;

/// <summary>
/// DatabaseMigrationResults is a concrete implementation for
/// IDatabaseMigrationResults interface.
/// </summary>
internal class DatabaseMigrationResults : IDatabaseMigrationResults
{
    #region Data Members
    private bool m_succeeded;
    private int m_errorId;
    private string m_errorDecription;
    private List<IDatabaseMigrationResult> m_results;
    #endregion

     #region Constructors
   
    /// <summary>
    /// DatabaseMigrationResult
    /// </summary>
    /// <param name="succeeded"> the succeeeded</param>
    public DatabaseMigrationResults(bool succeeded)
    {
        m_succeeded = succeeded;
        m_errorId = 0;
        m_errorDecription = null;
        // Created at once, so enumerating an empty result is safe.
        m_results = new List<IDatabaseMigrationResult>();
    }
    #endregion

    #region IDatabaseMigrationResults Members

    /// <summary>
    /// refer to the Database Migartion result interface
    /// </summary>
    public virtual bool Succeeded
    {   
        get { return (m_succeeded);}
    }
    /// <summary>
    /// refer to the Database migartion result interface
    /// </summary>
    public virtual int ErrorId
    {   
        get { return (m_errorId);}
    }
   
    /// <summary>
    /// refer to the Database migartion result interface
    /// </summary>
    public virtual string ErrorDescription
    {   
        get { return (m_errorDecription);}
    }
    #endregion

    #region Public Methods
    public void setErrorInfo(int errorId,string errorDecription)
    {
        // ErrorId stays 0 and ErrorDescription stays null until this is called; Succeeded is not
        // changed.
        m_errorId = errorId;
        m_errorDecription = errorDecription;
    }
    public void add(string name,string status)
    {
        // Each status string is mapped to a MigrationStatus when it is added.
        m_results.Add(new DatabaseMigrationResult(name,status));
    }
    #endregion

    #region IEnumerable Members
    public virtual IEnumerator<IDatabaseMigrationResult> GetEnumerator()
    {
        return (IEnumerator<IDatabaseMigrationResult>)m_results.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return (this.GetEnumerator());
    }

    #endregion
}
