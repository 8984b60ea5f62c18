/*
 * Deserializes a single T or a list of T from JSON files or streams with
 * DataContractJsonSerializer. The file-based methods return null or an empty list on failure: IO
 * errors are dropped silently, while XML and serialization errors are logged first. The stream
 * overloads let exceptions propagate. The IStreamReader overload uses JsonListParser to read large
 * arrays lazily, one object at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    public class JsonMediaReader<T> where T : class
    {
        public T Read(IFilePath fileName)
        {
            try
            {
                using (var stream = fileName.OpenRead())
                {
                    var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(T));
                    // The as cast yields null rather than throwing if the deserialized object is
                    // not a T.
                    var orders = dataContractJsonSerializer.ReadObject(stream) as T;

                    return orders;
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (System.Exception e) when (e is XmlException || e is SerializationException)
            {
                LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_GENERAL_ERROR,
                    "Suspect error with file encoding");
                LogManager.FENRETOLogger.WriteExceptionToLog(
                    e, LogConstants.LOG_ID_GENERAL_ERROR);

                return null;
            }
        }

        public IList<T> ReadList(IFilePath fileName)
        {
            try
            {
                using (Stream stream = fileName.OpenRead())
                {
                    var dataContractJsonSerializer =
                        new DataContractJsonSerializer(typeof(List<T>));

                    return dataContractJsonSerializer.ReadObject(stream) as List<T>;
                }
            }
            catch (IOException)
            {
                // Failures return ReadOnlyList<T>.Empty rather than null, unlike Read.
                return ReadOnlyList<T>.Empty;
            }
            catch (System.Exception e) when (e is XmlException || e is SerializationException)
            {
                LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_GENERAL_ERROR,
                    "Suspect error with file encoding");
                LogManager.FENRETOLogger.WriteExceptionToLog(
                    e, LogConstants.LOG_ID_GENERAL_ERROR);

                return ReadOnlyList<T>.Empty;
            }
        }

        /// <summary>
        /// Does not dispose the stream or catch deserialization errors.
        /// </summary>
        public IList<T> ReadList(Stream stream)
        {
            var dataContractJsonSerializer =
                new DataContractJsonSerializer(typeof(List<T>));

            return dataContractJsonSerializer.ReadObject(stream) as List<T>;
        }

        /// <summary>
        /// Reads a json list in a streaming fashion, yielding one item at a time as they are parsed from the stream.
        /// </summary>
        public IEnumerable<T> ReadList(IStreamReader streamReader)
        {
            // One serializer for T is reused for every item. Nothing is read until the result is
            // enumerated, and parse errors surface during enumeration.
            var dataContractJsonSerializer =
                new DataContractJsonSerializer(typeof(T));

            var jsonParser = new JsonListParser();
            return jsonParser
                .ToEnumerable(streamReader)
                .Select(stream => dataContractJsonSerializer
                    .ReadObject(stream) as T);
        }
    }
}
