using System;

using CalneVio.Services.Device.BackupRestore;

/// <summary>
/// Subcategory implementation class to encapsulate a category for backup
/// </summary>
internal class SubCategory : ISubCategory
{
    #region Data members
    private readonly string m_PackageId;
    private readonly string m_Name;
    private readonly string m_Version;
    private readonly string m_Type;
    private readonly string m_Detail;
    private readonly uint m_Count;
    private readonly UInt64 m_Size;
    #endregion

    #region Constructors

    /// <summary>
    /// Every value is stored once as given and never changes; the fields are readonly.
    /// </summary>
    public SubCategory(string packageId, string name, string version, string type, string detail, uint count, UInt64 size)
    {
        // Construct a sub-category based on data from the UNIX platform.
        m_PackageId = packageId;
        m_Name      = name;
        m_Version   = version;
        m_Type      = type;
        m_Detail    = detail;
        m_Count     = count;
        // Count and Size are taken as given; nothing checks that they agree.
        m_Size      = size;
    }
    #endregion

    #region ISubCategory Members
    /// <summary>
    /// refer to the ISubCategory interface
    /// </summary>
    public virtual string PackageId
    {
        get { return m_PackageId; }
    }

    /// <summary>
    /// refer to the ISubCategory interface
    /// </summary>
    public virtual string Name
    {
        get { return m_Name; }
    }

    /// <summary>
    /// refer to the ISubCategory interface
    /// </summary>
    public virtual string Version
    {
        get { return m_Version; }
    }

    /// <summary>
    /// refer to the ISubCategory interface
    /// </summary>
    public virtual string Type
    {
        get { return m_Type; }
    }

    /// <summary>
    /// refer to the ISubCategory interface
    /// </summary>
    public virtual string Detail
    {
        get { return m_Detail; }
    }

    /// <summary>
    /// refer to the ISubCategory interface
    /// </summary>
    public virtual uint Count
    {
        get { return m_Count; }
    }

    public virtual UInt64 Size
    {
        get { return m_Size; }
    }
    #endregion
}
