/*
 * Resolves schema definitions for a data type: every lookup turns the InfoType value into its
 * name, fetches that name's ObjectVersions from the collection given to the constructor, then asks
 * it for a definition or a version.
 */
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media.DataAccess.InfoAdapters;


namespace Torrora.Media.DataAccess
{
    /// <summary>
    /// Class to lookup Data Schema archetypes.
    /// </summary>
    public class DataSchema
    {
        /// <summary>
        /// The constructor always replaces this initial empty collection.
        /// </summary>
        private readonly ObjectVersionsCollection _objectVersionsCollection = new ObjectVersionsCollection();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="objectVersionsCollection"></param>
        public DataSchema(ObjectVersionsCollection objectVersionsCollection)
        {
            _objectVersionsCollection = objectVersionsCollection;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="infoType"></param>
        /// <returns></returns>
        public ObjectVersions GetObjectVersions(InfoType infoType)
        {
            // An InfoType whose name was never registered makes the collection's indexer throw
            // KeyNotFoundException.
            return _objectVersionsCollection.GetObjectVersionsForType(infoType.ToString());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="infoType"></param>
        /// <param name="version"></param>
        public ObjectDefinition GetObjectDefinition(InfoType infoType, VersionInfo version)
        {
            ObjectVersions objectVersions = GetObjectVersions(infoType);
            // This is the exact-match indexer: unlike ObjectVersions.GetDefinition, it has no
            // fallback to the nearest lower version, so a missing version throws
            // KeyNotFoundException.
            return objectVersions[version];
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="infoType"></param>
        public ObjectDefinition GetLatestObjectDefinition(InfoType infoType)
        {
            ObjectVersions objectVersions = GetObjectVersions(infoType);
            return objectVersions.LatestObjectDefinition;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="infoType"></param>
        public VersionInfo GetLatestObjectVersion(InfoType infoType)
        {
            ObjectVersions objectVersions = GetObjectVersions(infoType);
            return objectVersions.LatestVersion;
        }
    }
}
