/*
 * Converts a map from album id to integer offset into a long-keyed dictionary that
 * DataContractSerializer can write to a stream, and reverses that conversion when reading.
 * Serialize and Deserialize work as a pair, because the stream holds the serializer's
 * Dictionary<long, int> form. Serialization errors are logged instead of thrown.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.MobileMediaSync
{
    /// <summary>
    /// Handles serialization of the Art Offset Dictionary
    /// </summary>
    public static class ArtOffsetDictionarySerializer
    {
        # region Public  Members

        /// <summary>
        /// Serializes the specified dictionary into the stream.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="stream">The stream.</param>
        public static void Serialize(IDictionary<IntegerAlbumId, int> dictionary, Stream stream)
        {
            // Each key is flattened to its AsInt64 value. Add throws if two ids give the same
            // long.
            var tempDictionary = new Dictionary<long, int>();
            foreach (KeyValuePair<IntegerAlbumId, int> keyValuePair in dictionary)
            {
                tempDictionary.Add(keyValuePair.Key.AsInt64,keyValuePair.Value);
            }

            // Only SerializationException is caught, so any other exception from the serializer or
            // stream reaches the caller.
            try
            {
                var serializer = new DataContractSerializer(typeof(Dictionary<long, int>));
                serializer.WriteObject(stream, tempDictionary);
            }
            catch (SerializationException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_WRITE_TLE_ERROR);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WRITE_TLE_ERROR,"Failed to serialize the art offset dictionary");
            }
        }

        /// <summary>
        /// Deserializes the specified stream into a dictionary object.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>The new dictionary </returns>
        public static IDictionary<IntegerAlbumId, int> Deserialize(Stream stream)
        {
            try
            {
                var serializer = new DataContractSerializer(typeof(Dictionary<long, int>));
                var temporaryDictionary = (Dictionary<long, int>)serializer.ReadObject(stream);

                var dictionary = new Dictionary<IntegerAlbumId, int>();
                foreach (var keyValuePair in temporaryDictionary)
                {
                    // Each id is rebuilt from the long stored for it, which mirrors the AsInt64
                    // step in Serialize.
                    dictionary.Add(new IntegerAlbumId(keyValuePair.Key), keyValuePair.Value);
                }
                return dictionary;
            }
            catch (SerializationException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_WRITE_TLE_ERROR);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WRITE_TLE_ERROR,"Failed to Deserialize the art offset dictionary");
            }

            // This is reached only after a logged SerializationException. The empty result looks
            // the same to callers as a stored empty dictionary.
            return new Dictionary<IntegerAlbumId, int>();
        }

        # endregion
    }
}
