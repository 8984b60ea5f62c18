/*
 * Carries a string identifier as event data, set at construction and exposed read-only through
 * Identifier.
 */
using System;

namespace CalneVio.DataSync.PiSynchFacade
{
    internal class SyncApiStateEventArgs : EventArgs
    {
        private string identifier;
            
        internal SyncApiStateEventArgs(string identifier)
        {
            this.identifier = identifier;
        }

        public string Identifier
        {
            get { return identifier; }
        }
    }
}
