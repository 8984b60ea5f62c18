/*
 * Read-only view over a list of database descriptions supplied by the caller, offering lookup by
 * name and enumeration. The constructor stores the caller's list reference rather than a copy, so
 * later changes the owner makes to that list show through here. Lookups walk the list in order and
 * compare names with ==, which is ordinal and case-sensitive, so when two entries share a name the
 * earlier one wins.
 */
#region Using Directives
using System.Collections.Generic;
using System.Collections;
using System;
using CalneVio.Services.Device.DatabaseAPI;
using System.Runtime.InteropServices;
using Torrora.Common.Utilities;
using CalneVio.Services.Logging;
#endregion

unsafe class DatabaseInformationList : IDatabaseInformationList, IDisposable
{
    private List<IDatabaseInformation> m_databases;

    internal DatabaseInformationList( List<IDatabaseInformation> databases )
    {
        this.m_databases = databases;
    }

    #region IDatabaseInformationList Members

    [return: MarshalAs( UnmanagedType.U1 )]
    public bool Contains( String databaseName )
    {
        // A null databaseName matches only an entry whose Name is also null.
        foreach ( IDatabaseInformation currentDatabase in this.m_databases )
        {
            if ( currentDatabase.Name == databaseName )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same search as Contains, but it returns the first matching entry, or null when nothing
    /// matches or the list is empty.
    /// </summary>
    public IDatabaseInformation Database( String databaseName )
    {
        IDatabaseInformation currentDatabase = null;
		
	    foreach ( IDatabaseInformation Item in this.m_databases ) 
		{
		    currentDatabase = Item;
		    if ( currentDatabase.Name == databaseName ) 
			{
			    return currentDatabase;
			}
	    }
		return null;
    }

    #endregion

    #region IEnumerable<T> Members

    public IEnumerator<IDatabaseInformation> GetEnumerator()
    {
        return this.m_databases.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    #endregion

    private void InternalDispose()
    {
    }

    /// <summary>
    /// InternalDispose is empty, so disposing releases nothing and leaves the contained
    /// IDatabaseInformation entries undisposed.
    /// </summary>
    protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] Boolean finalDispose )
    {
        if ( finalDispose )
        {
            InternalDispose();
        }
    }

    public void Dispose()
    {
        Dispose( true );
        GC.SuppressFinalize( this );
    }
}
