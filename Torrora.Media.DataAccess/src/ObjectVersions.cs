using System;
using System.Collections.Generic;
using Torrora.Application.Utilities.Constants; //exception strings
using Torrora.Common.Utilities;


namespace Torrora.Media.DataAccess
{
    /// <summary>
    /// 
    /// </summary>
    public class ObjectVersions : Dictionary<VersionInfo, ObjectDefinition>
    {
        /// <summary>
        /// Upper bound for searches; a version at or above it is never returned as "latest".
        /// </summary>
        private readonly VersionInfo _maxVersion = new VersionInfo("99.99.99.99"); //believed to be a bit far-sighted
        private readonly VersionInfo _minVersion = new VersionInfo("0.0.0.0");

        private Type _classType;
        private Type _adapterType;
        
        /// <summary>
        /// This method finds the ObjectDefinition that least approximates the requested version.
        /// 
        /// I.e., If no exact match is found and searches all of the known ObjectDefinitions
        /// to find (1) the the most recent ObjectDefinition whose version is still smaller than
        /// the query (e.g., 3.7.1 is the result when the Sync definitions are {1,2,3,3.5,3.7,3.7.1,4} and
        /// the query is 3.7.2, and (2) the early definition for the case where the query is smaller
        /// than all of the object definitions (e.g., 1.0.0.0 if the query is 0.5.1 and {1,2,...} is the 
        /// set of definitions.
        /// </summary>
        /// <param name="version"></param>
        public ObjectDefinition GetDefinition(VersionInfo version)
        {
            ObjectDefinition o;

            // An exact match wins; otherwise the nearest lower version is used, e.g. known {1,2,4}
            // and query 3 gives 2.
            if (this.TryGetValue(version, out o))
            {
                return o;
            }

            VersionInfo key = GetLatestVersionLessThan(version);

            // When no known version is lower, the search returns the minimum, which is not a key,
            // and the earliest definition is used instead: known {1,2} and query 0.5 gives 1.
            if (!this.ContainsKey(key))
            {
                return this.EarliestObjectDefinition;
            }

            return this[key];
        }

        private VersionInfo GetLatestVersionLessThan(VersionInfo version)
        {
            VersionInfo latest = _minVersion;
            foreach (KeyValuePair<VersionInfo, ObjectDefinition> kvp in this)
            {
                if (kvp.Key < version && latest < kvp.Key)
                {
                    latest = kvp.Key;
                }
            }

            return latest;
        }

        /// <summary>
        /// Returns the definition of the highest version in the version table.
        /// </summary>
        public ObjectDefinition LatestObjectDefinition
        {
            get
            {
                return GetDefinition(_maxVersion);
            }
        }

        /// <summary>
        /// Returns the definition of the lowest version in the version table.
        /// </summary>
        public ObjectDefinition EarliestObjectDefinition
        {
            get
            {
                // Throws FormatException when the table is empty.
                return this[this.EarliestVersion];
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public VersionInfo LatestVersion
        {
            get { return this.GetLatestVersionLessThan(_maxVersion); }
        }

        /// <summary>
        /// 
        /// </summary>
        public VersionInfo EarliestVersion
        {
            get
            {
                // Starting at the upper limit means a table holding only that version is reported
                // as empty.
                VersionInfo earliest = _maxVersion; // earliest version so far
                foreach (KeyValuePair<VersionInfo, ObjectDefinition> kvp in this)
                {
                    if (kvp.Key < earliest)
                    {
                        earliest = kvp.Key;
                    }
                }
                
                //INVARIANTS:  If we've spotted some non-_maxVersion version, then
                //             we could safely return it.
                //             Because we've _confirmed_ the existence of some lower version,
                //             no new candidate versions will arise.
                if (earliest == _maxVersion)
                {
                    throw new FormatException("No versions exist.");
                }
                return earliest;
            }
        }

        /// <summary>
        /// Type that gets converted to the data
        /// </summary>
        public Type ClassType
        {
            get { return _classType; }
            set { _classType = value; }
        }

        /// <summary>
        /// Class that converts the object to string that gets written to the pipe or yield structure item.
        /// </summary>
        public Type AdapterType
        {
            get { return _adapterType; }
            set { _adapterType = value; }
        }
    }
}
