/*
 * Event data that carries one IFsdsList, which can be replaced after construction.
 */
using System;


namespace Torrora.Media.Source
{  
    public class RemoveFsdsListEventArgs : EventArgs
    {
        public RemoveFsdsListEventArgs( IFsdsList list )
        {
            List = list;
        }

        public IFsdsList List { get; set; }
    }
}
