using System;
using System.Data;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Diskmap;
using Torrora.Common.Filesystem.Diskmap.Helpers;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.DataAccess.InfoAdapters
{
    /// <summary>
    /// Writes a data set by first building a complete disk map in a temporary folder and then
    /// copying that file to the target path.
    /// </summary>
    public class DiskMapCommands
    {
        private readonly DataTransportConnectionManager _connectionManager;

        /// <summary>
        /// 
        /// </summary>
        public DiskMapCommands()
        {
            _connectionManager = new DataTransportConnectionManager();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="dataSetInfo"></param>
        /// <param name="fileFormatter"></param>
        public void Write(IFilePath filePath, DataSetInfo dataSetInfo, IFileFormatter fileFormatter)
        {
            try
            {
                //Create the diskmap file.
                DataCommand diskWriter = GetWriteCommand(filePath, dataSetInfo, fileFormatter);

                //Copy the disk map file to flash
                diskWriter.Execute();
            }
            catch (DataTransportException e)
            {
                // The failure is logged here and rethrown unchanged; the adapter logs it again and
                // wraps it.
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_FILE_ACCESS_COMMANDS_WRITE_ERROR);
                throw;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="dataSetInfo"></param>
        /// <param name="fileFormatter"></param>
        /// <returns></returns>
        public DataCommand GetWriteCommand(IFilePath filePath, DataSetInfo dataSetInfo, IFileFormatter fileFormatter)
        {
            // The map is built first in a local temporary file, and the target is replaced only by
            // the copy step.
            IFolderPath appDataFolder, tempFolder;
            IFilePath tempFile;
            appDataFolder = MediaSyncConstantFolders.ApplicationData;
            tempFolder = appDataFolder.Combine<IFolderPath>("tmp");

            tempFolder.EnsureExists();
            // The temporary name is the target's file name with the ".$$" extension, so two
            // targets with the same name share one temporary file.
            tempFile = tempFolder.ChildFileWithExtension(filePath.FileName, ".$$");

            //Delete the temp file if it exists.
            if (tempFile.Exists)
            {
                // A leftover file from an earlier write is removed so the map starts empty; a
                // failed delete is not reported.
                tempFile.TryDelete();
            }

            //Create a temporary disk map to contain the data.
            DiskMap tempMap = new DiskMap(tempFile);
            try
            {
                tempMap.Open();
                SerializableLong zero = new SerializableLong(0);

                //Store the database version in a special key-value.
                tempMap.SetVersion(dataSetInfo.Version.ToString());

                //Copy the rows
                foreach (DataRow row in dataSetInfo.ContentTable.Rows)
                {
                    // Column 1 is used as the record key and must hold a long; rows that share a
                    // key overwrite each other.
                    SerializableLong key = new SerializableLong((long)row[1]);
                    tempMap.Put(key, zero, new SerializableString(fileFormatter.FormatDataRow(row)));

                }
            }
            finally
            {
                // The map is disposed before the copy is built, so the copy reads a closed,
                // complete file.
                tempMap.Dispose();
            }

            //Transfer the diskmap file from the temporary location to the SD card
            StreamLocation from = new StreamLocation(tempFile);
            FileLocation to = new FileLocation(filePath);
            return new CopyCommand(from, to, null, _connectionManager);
        }
    }
}
