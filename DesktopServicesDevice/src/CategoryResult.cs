/*
 * An immutable record of one category's id, name and type, filled by the constructor and exposed
 * read-only through ICategoryResult; null arguments are stored and returned as given.
 */
using System;

using CalneVio.Services.Device.BackupRestore;

/// <summary>
/// internal implementation class for ICategoryResult
/// </summary>
internal class CategoryResult : ICategoryResult
{
    #region Data Members
    private string _id;
    private string _name;
    private string _type;
    #endregion

    #region Constructors
    public CategoryResult(string id, string name, string type)
    {
        _id = id;
        _name = name;
        _type = type;
    }
    #endregion

    #region ICategoryResult Members
    public virtual string Id
    {
        get { return _id; }
    }

    public virtual string Name
    {
        get { return _name; }
    }

    public virtual string Type
    {
        get { return _type;  }
    }
    #endregion
}
