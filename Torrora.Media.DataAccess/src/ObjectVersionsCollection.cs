/*
 * Maps type-name strings to their ObjectVersions; lookup uses the Dictionary indexer, so an
 * unknown name throws KeyNotFoundException rather than returning null.
 */
using System.Collections.Generic;


namespace Torrora.Media.DataAccess
{
    /// <summary>
    /// 
    /// </summary>
    public class ObjectVersionsCollection : Dictionary<string, ObjectVersions>
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="infoType"></param>
        public ObjectVersions GetObjectVersionsForType(string infoType)
        {
            return this[infoType];
        }
    }
}
