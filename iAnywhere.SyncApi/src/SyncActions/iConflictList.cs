/*
 * Holds conflicts that can be added and cleared, read in turn through a First/Next cursor kept
 * inside the object.
 */
using System;
using NorriRix;

namespace iAnywhere.SyncApi.SyncActions
{
    public interface IConflictList
    {
        Object Conflicts { get; set; }

        Conflict GetFirstConflict();
        Conflict GetNextConflict();

        int AddConflict(Conflict aNewConflict);

        void Clear();
    }
}
