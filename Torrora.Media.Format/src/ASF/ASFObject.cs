/*
 * Base for every parsed object: its identifying GUID and its stored size, which the readers treat
 * as including the 24-byte GUID and size prefix.
 */
using System;

namespace Torrora.Media.Format.ASF
{
    public class ASFObject
    {
        private Guid _guid;
        private long _objectSize;


        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public long ObjectSize
        {
            get { return _objectSize; }
            set { _objectSize = value; }
        }
    }
}
