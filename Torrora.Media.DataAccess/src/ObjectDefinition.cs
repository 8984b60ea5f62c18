using System;
using System.Collections.Generic;
using Torrora.Application.Utilities.Constants; //exception strings


namespace Torrora.Media.DataAccess
{
    /// <summary>
    /// This dictionary of standardized string property names versus their types.
    /// This is basically a cross between a Dictionary and a DataTable schema
    /// </summary>
    public class ObjectDefinition : Dictionary<string, Type>
    {
        /// <summary>
        /// Holds at most one entry, because the IndexProperty setter refuses a second value.
        /// </summary>
        private List<string> _indexProperties = new List<string>();

        /// <summary>
        /// 
        /// </summary>
        public Dictionary<string, Type>.KeyCollection PropertyNames
        {
            get { return this.Keys; }
        }

        /// <summary>
        /// Contains the set of all properties that don't participate in the index.
        /// </summary>
        public IEnumerable<string> NonIndexProperties
        {
            get
            {
                // When no index is set, IndexProperty is empty, so every property is returned.
                foreach (string key in this.Keys)
                {
                    if (key != this.IndexProperty)
                    {
                        yield return key;
                    }
                }
                yield break;
            }
        }

        /// <summary>
        /// The number of properties in a container.
        /// </summary>
        public int PropertyCount
        {
            get
            {
                // Used by the reader as the number of fields per line, so it must equal the column
                // count of the stored layout.
                return this.Count;
            }
        }

        /// <summary>
        /// Retrieve the type associated with the given property name.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public Type PropertyType(string propertyName)
        {
            return this[propertyName];
        }

        /// <summary>
        /// The name of the indexing property.
        /// </summary>
        public string IndexProperty
        {
            get
            {
                if (_indexProperties.Count == 0)
                {
                    // An empty string stands for "no index"; HasIndex gives the same answer.
                    return string.Empty;
                }
                return _indexProperties[0];
            }
            set
            {
                if (_indexProperties.Count > 0)
                {
                    // The index can be set only once per definition.
                    throw new InvalidOperationException(LogConstants.DATA_ACCESS_OBJECT_DEFINITIONS_INDEX_ALREADY_SET);
                }
                _indexProperties.Add(value);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool HasIndex
        {
            get { return _indexProperties.Count > 0; }
        }

        /// <summary>
        /// 
        /// </summary>
        public IList<string> IndexProperties
        {
            get
            {
                // The live list is returned, so callers can add to it and bypass the single-index
                // check.
                return _indexProperties;
            }
        }
    }
}
