using System.Collections.Generic;

using CalneVio.Services.Device.BackupRestore;

/// <summary>
/// internal implmentation class for ICategoryResults
/// </summary>
internal class CategoryResults : ICategoryResults
{
    #region Data Members
    private List<ICategoryResult> m_results;
    #endregion

    #region Constructors
    public CategoryResults()
    {
        m_results = null;
    }
    #endregion
    #region ICategoryResults Members

    public virtual bool HasErrors
    {
        get
        {
            // Non-null only after the first Add, so any added category counts as an error.
            return (null != m_results);
        }
    }

    public virtual IEnumerator<ICategoryResult> GetEnumerator()
    {
        // Yields an empty sequence when nothing was added.
        return (IEnumerator<ICategoryResult>)(m_results ?? new List<ICategoryResult>()).GetEnumerator();
    }

    #endregion

    #region Public Methods
    //	Summary
    //		Add
    //
    //	Parameters
    //		id  
    //			The ID of the catgory which failed.
    //		name
    //			The name of the category which failed.
    //		type
    //			The type of the category which failed.
    //	Return Value
    //		NONE
    public void Add(string id, string name, string type)
    {
        // The list is created lazily because its existence is what HasErrors reports.
        if (m_results == null)
        {
            m_results = new List<ICategoryResult>();
        }
        m_results.Add(new CategoryResult(id, name, type));
    }
    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return (this.GetEnumerator());
    }

    #endregion
}
