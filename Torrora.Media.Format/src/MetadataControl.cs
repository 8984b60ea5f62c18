/*
 * Defines a read-only metadata view of string values by key plus binary attachments, and an
 * implementation that fills that view through put and addObject. String values live in a Hashtable
 * guarded by locking the table itself. Attachments live in an array that grows by one per accepted
 * object, under a separate lock.
 */
using System;
using System.Collections;

using Torrora.Media.Music;

namespace Torrora.Media.Format
{
    public abstract class MetadataControl
    {
        public const string AUTHOR_KEY = "author";

        public const string COPYRIGHT_KEY = "copyright";

        public const string DATE_KEY = "date";

        public const string TITLE_KEY = "title";

        public abstract string[] getKeys();

        public abstract string getKeyValue(string key);

        public abstract MetadataObject[] getMetadataObjects();
    }

    public sealed class MetaDataControlImpl : MetadataControl
    {
        private readonly Hashtable _metaData = new Hashtable();

        private MetadataObject[] _binaryObjects = new MetadataObject[0];

        private readonly object _binaryObjectsLock = new object();

        /// <summary>
        /// Null values are dropped and never clear an entry, and a repeated key overwrites the
        /// earlier value.
        /// </summary>
        public void put(string key, string value)
        {
            if (value != null)
            {
                lock (_metaData)
                {
                    _metaData[key] = value;
                }
            }
        }

        public void addObject(MetadataObject metadata)
        {
            if (metadata != null)
            {
                byte[] data = metadata.getData();

                // An object is kept only if it carries non-empty data or a non-empty URL.
                if ((data != null && data.Length > 0) || 
                    !string.IsNullOrEmpty(metadata.getURL()))
                {
                    lock (_binaryObjectsLock)
                    {
                        // Array.Resize allocates a new array, so an array already returned by
                        // getMetadataObjects keeps its earlier length.
                        Array.Resize(ref _binaryObjects, _binaryObjects.Length + 1);
                        _binaryObjects[_binaryObjects.Length - 1] = metadata;
                    }
                }
            }
        }

        public int size()
        {
            // Reads without taking the lock that put uses.
            return _metaData.Count;
        }

        public bool containsKey(string key)
        {
            return _metaData.ContainsKey(key);
        }

        public override string[] getKeys()
        {
            lock (_metaData)
            {
                var keys = new string[_metaData.Count];

                int i = 0;
                // Key order follows Hashtable enumeration, which is unspecified.
                foreach (string key in _metaData.Keys)
                {
                    keys[i++] = key;
                }

                return keys;
            }
        }

        public override string getKeyValue(string key)
        {
            if (key != null)
            {
                var value = (string)_metaData[key];
                if (value != null)
                {
                    return value;
                }
            }

            // Reached for a null key or for a key with no stored value.
            throw new ArgumentException();
        }

        public override MetadataObject[] getMetadataObjects()
        {
            return _binaryObjects;
        }
    }
}
