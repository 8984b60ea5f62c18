using System;
using System.Data;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Diskmap;
using Torrora.Common.Filesystem.Diskmap.Helpers;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.DataAccess.InfoAdapters
{
    /// <summary>
    /// Structure data file adapter
    /// </summary>
    public class DiskMapAdapter : DisposableBase, IInfoAdapter
    {
        #region Private Members
        private IFilePath _dataFilePath;
        private readonly ObjectVersions _objectVersions;
        private readonly IFileFormatter _fileFormatter;
        private readonly DiskMapCommands _diskMapCommands;
        #endregion

        #region Constructors

        /// <summary>
        /// 
        /// </summary>
        /// <param name="objectVersions"></param>
        public DiskMapAdapter(ObjectVersions objectVersions) : this(objectVersions, new PipeFileFormatter(), new DiskMapCommands()) { }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="objectVersions"></param>
        /// <param name="fileFormatter"></param>
        /// <param name="diskMapCommands"></param>
        public DiskMapAdapter(ObjectVersions objectVersions, IFileFormatter fileFormatter, DiskMapCommands diskMapCommands)
        {
            _objectVersions = objectVersions;
            _fileFormatter = fileFormatter;
            _diskMapCommands = diskMapCommands;
        }
        #endregion

        #region IInfoAdapter
        /// <summary>
        /// The connecation string
        /// </summary>
        public string ConnectionString
        {
            get { return _dataFilePath != null ? _dataFilePath.ToString() : string.Empty; }
            set
            {
                try { _dataFilePath = new FilePath(value); }
                catch (ArgumentOutOfRangeException e) { throw new DataAccessException(LogConstants.INFO_ADAPTER_CONNECTION_STRING_EMPTY, e); }
                catch (ArgumentNullException e) { throw new DataAccessException(LogConstants.INFO_ADAPTER_CONNECTION_STRING_EMPTY, e); }
            }
        }

        /// <summary>
        /// Reads in the pipe file and returns the representing structure data
        /// </summary> 
        //No connection is held open, so there's nothing to call Dispose() on.
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "No connection is held open, so there's nothing to call Dispose() on.")]
        public DataSetInfo Read()
        {
            // A file that is missing or empty yields the default data set; a map without a
            // version, or with an empty value, falls back to the delimited reader; only an
            // IOException from that reader falls back to the default too.
            DataSetInfo dataSet;
            SerializableString serString = new SerializableString("");
            long fileSize;
            // Zero length counts as "no file", so an empty file is never opened as a disk map.
            if (_dataFilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.RefreshIfNeeded, out fileSize) && fileSize > 0)
            {
                try
                {
                    int cols;
                    //No connection is held open, so there's nothing to call Dispose() on.
                    using (DiskMap dm = new DiskMap(this._dataFilePath))
                    {
                        dm.Open();
                        //If we don't find an object version we can't adapt.. yet.
                        string dataSetVersion = dm.GetVersion();
                        if (!string.IsNullOrEmpty(dataSetVersion))
                        {
                            Torrora.Common.Utilities.VersionInfo versionInfo = new global::Torrora.Common.Utilities.VersionInfo(dataSetVersion);
                            // The layout is chosen by the stored version, and an unknown version
                            // maps to the nearest older definition, so the column count below
                            // matches the layout that wrote the file.
                            ObjectDefinition objDef = _objectVersions.GetDefinition(versionInfo);
                            dataSet = new DataSetInfo(versionInfo, objDef);
                            cols = objDef.PropertyCount;
                        }
                        else
                        {
                            // With no stored version there is no layout to parse against, so the
                            // file is handed to the delimited fallback below.
                            throw new InvalidHeapFileException();
                        }

                        //Read every Disk Map item and add it to the DataTable
                        foreach (SerializableLong sl in dm.Keys(new SerializableLong(0)))
                        {
                            // The same empty SerializableString is passed as a template for every
                            // lookup; only the returned object is read.
                            SerializableString ss = dm.Get(sl, new SerializableLong(0), serString) as SerializableString;
                            // An empty value cannot produce a row, so the whole file is treated as
                            // a different format rather than skipping that record.
                            if (ss != null && !string.IsNullOrEmpty(ss.Value))
                            {
                                DataRow row = dataSet.ContentTable.Rows.Add(_fileFormatter.ParseLine(ss.Value, cols));
                            }
                            else
                            {
                                //INVARIANT:  this.GetFileKeyCollection() has returned a SerializableLong we can't convert
                                //  to a FileKey object; something's wrong.
                                throw new InvalidHeapFileException();
                            }
                        }
                    }
                }
                //Attempt to interpret the data in the file as a serialized DataSetInfo.
                catch (InvalidHeapFileException)
                {
                    try
                    {
                        //Attempt to treat the input as a delimited table in an upgrade situation.
                        //No connection is held open, so there's nothing to call Dispose() on.
                        using (PipeFileAdapter uga = new PipeFileAdapter(_objectVersions))
                        {
                            // The fallback reader opens the same path this adapter was given.
                            uga.ConnectionString = this.ConnectionString;
                            dataSet = uga.Read();
                        }
                    }
                    // Unable to interpret the file; either no data could be
                    // parsed, or the parsing failed gracefully.
                    catch (IOException)
                    {
                        // Only IOException leads here; any other exception thrown by the fallback
                        // reader reaches the caller.
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FENRETO_CORRUPT, "FENRETO file is corrupt: " + this._dataFilePath);
                        dataSet = GetDefaultDataSetInfo();
                    }
                }
            }
            else
            {
                dataSet = GetDefaultDataSetInfo();
            }

            return dataSet;
        }

        /// <summary>
        /// Builds an empty table whose version comes from this assembly, so a new file is stamped
        /// with the running build's layout.
        /// </summary>
        private DataSetInfo GetDefaultDataSetInfo()
        {
            global::Torrora.Common.Utilities.VersionInfo dataSetVersion = new global::Torrora.Common.Utilities.VersionInfo(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // A major version of zero is replaced with the newest known version, so the stamp
            // always names a layout present in the version table.
            if (dataSetVersion.MajorVersion == 0) // quiet build... so version is 0; get some real value in there
            {
                dataSetVersion = _objectVersions.LatestVersion;
            }
            ObjectDefinition objDef = _objectVersions.GetDefinition(dataSetVersion);
            return new DataSetInfo(dataSetVersion, objDef);
        }

        /// <summary>
        /// Writes the structure data to the pipe file
        /// </summary>
        /// <param name="dataSet">The structure data</param>
        public void Write(DataSetInfo dataSet)
        {
            // Write failures are logged and rethrown as DataAccessException, so callers only need
            // to catch one type.
            try { _diskMapCommands.Write(_dataFilePath, dataSet, _fileFormatter); }
            catch (IOException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_FILE_ADAPTER_READ_IO_ERROR);
                throw new DataAccessException(LogConstants.INFO_ADAPTER_WRITE_IO_ERROR, e);
            }
            catch (AccessViolationException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_FILE_ADAPTER_READ_ACCESS_ERROR);
                throw new DataAccessException(LogConstants.INFO_ADAPTER_WRITE_ACCESS_ERROR, e);
            }
            catch (DataTransportException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                throw new DataAccessException(LogConstants.INFO_ADAPTER_WRITE_DATATRANSPORT_ERROR, e);
            }
        }

        /// <summary>
        /// Writes an empty diskmap to the default location.
        /// </summary>
        public void WriteEmptyDiskMap()
        {
            // Goes through Write, so it replaces any existing file with a table that has a version
            // and no rows.
            Write(this.GetDefaultDataSetInfo());
        }

        /// <summary>
        /// Returns a data command for use with DataTransportManager which pauses until commit to writes.
        /// </summary>
        /// <param name="dataSet">Data set to be transformed and written.</param>
        /// <returns>Ready to execute data command.</returns>
        public DataCommand GetDeferredWrite(DataSetInfo dataSet)
        {
            // Builds the temporary map now but copies it only when the returned command is
            // executed.
            return _diskMapCommands.GetWriteCommand(_dataFilePath, dataSet, _fileFormatter);
        }
        #endregion
    }
}
