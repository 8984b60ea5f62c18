/*
 * Reads and writes whole data files through transport commands, which all share one
 * DataTransportConnectionManager created with the instance. A write renders the version header and
 * the formatted rows into one UTF-8 buffer in memory, then copies that buffer to the target file.
 * GetWriteCommand returns the copy without running it so callers can run it later, while Write
 * runs and disposes it at once.
 */
using System;
using System.IO;
using System.Text;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.DataAccess.InfoAdapters
{
	public class FileAccessCommands : IFileAccessCommands
	{
		private readonly DataTransportConnectionManager _connectionManager;

		public FileAccessCommands()
		{
			_connectionManager = new DataTransportConnectionManager();
		}

		public void Write(IFilePath filePath, DataSetInfo dataSetInfo, IFileFormatter fileFormatter)
		{
            try
            {
                // The command is disposed whether it succeeds or not. Transport failures are
                // logged and rethrown unchanged; other exceptions pass through unlogged.
                using (DataCommand writeDataCommand = GetWriteCommand(filePath, dataSetInfo, fileFormatter))
                {
                    writeDataCommand.Execute();
                }
            }
            catch (DataTransportException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_FILE_ACCESS_COMMANDS_WRITE_ERROR);
                throw;
            }
		}

		public DataCommand GetWriteCommand(IFilePath filePath, DataSetInfo dataSetInfo, IFileFormatter fileFormatter)
		{
			StringBuilder contentsOfDataFile = new StringBuilder();
			contentsOfDataFile.AppendLine("version:" + dataSetInfo.Version);
			contentsOfDataFile.Append(fileFormatter.FormatDataTable(dataSetInfo.ContentTable));

			// The whole file is assembled in memory before anything is copied.
			byte[] inMemoryBuffer = Encoding.UTF8.GetBytes(contentsOfDataFile.ToString());
			BufferSegment inMemoryData = new BufferSegment(inMemoryBuffer, 0, inMemoryBuffer.Length);

			StreamBuilder sb = new StreamBuilder();
			sb.AddSegment(inMemoryData);
			
			StreamLocation source = new StreamLocation(sb, filePath.FileExtension, filePath);
			FileLocation destination = new FileLocation(filePath);

			// The copy does not happen until the returned command is executed.
			return new CopyCommand(source, destination, null, _connectionManager);
		}

		public StreamReader Read(IFilePath filePath)
		{
            try
            {
                using (GetFileCommand readDataCommand = new GetFileCommand(new FileLocation(filePath), null,
                    _connectionManager))
                {
                    readDataCommand.Execute();

                    // The reader wraps the command's stream, and the caller owns and disposes the
                    // reader.
                    StreamReader sr = new StreamReader(readDataCommand.Stream);

                    return sr;
                }
            }
            catch (Exception e)
            {
                // Every failure is logged before it is rethrown unchanged.
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_FILE_ACCESS_COMMANDS_READ_ERROR);
                throw; 
            }
		}
	}
}
