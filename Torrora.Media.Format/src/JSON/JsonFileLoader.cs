/*
 * Wraps saving and loading of one JSON file behind a lock held per instance, and hands the work to
 * a JsonMediaWriter and a JsonMediaReader for the same type.
 */
using System;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    public class JsonFileLoader<T> where T : class
    {
        readonly IFilePath _filePath;
        private readonly object _fileAccessLock = new object();
        readonly JsonMediaWriter<T> _jsonWriter = new JsonMediaWriter<T>();
        readonly JsonMediaReader<T> _jsonReader = new JsonMediaReader<T>();

        public JsonFileLoader(IFilePath filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// Any exception from writing is logged and reported as false, not thrown.
        /// </summary>
        public bool Save(T item)
        {
            try
            {
                lock (_fileAccessLock)
                    _jsonWriter.Write(_filePath, item);

                return true;
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(
                    e, LogConstants.LOG_ID_GENERAL_ERROR);
                return false;
            }
        }

        /// <summary>
        /// Returns null when the reader catches an IO or format error. Other exceptions from
        /// reading reach the caller, unlike in Save.
        /// </summary>
        public T Load()
        {
            object itemToLoad;

            lock (_fileAccessLock)
                itemToLoad = _jsonReader.Read(_filePath);

            return (T)itemToLoad;
        }
    }
}
