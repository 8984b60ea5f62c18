/*
 * Stores a data set as a text file whose first line is a version header and whose further lines
 * each hold one row in the formatter's text form; the byte-level reads and writes are delegated to
 * IFileAccessCommands. Read picks the object definition from the header and falls back to the
 * earliest schema version when the header is missing or malformed. A missing or empty file gives a
 * default empty data set, and files that fail to load for other reasons are moved aside to a
 * backup with extension cor. ConnectionString supplies the file path and must be set before Read,
 * which dereferences it.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.DataAccess.InfoAdapters
{
	public abstract class FileAdapter : DisposableBase, IInfoAdapter
	{
		private IFilePath _dataFilePath;
		private readonly ObjectVersions _objectVersions;
		private readonly IFileFormatter _fileFormatter;
		private readonly IFileAccessCommands _fileAccessCommands;
		private readonly Regex _allNumeric;

		public FileAdapter(ObjectVersions objectVersions, IFileFormatter fileFormatter, IFileAccessCommands fileAccessCommands)
		{
			_objectVersions = objectVersions;
			_fileFormatter = fileFormatter;
			_fileAccessCommands = fileAccessCommands;
			_allNumeric = new Regex(@"[1-9][.][0-9][.][0-9]*[.0-9]");
		}

		public void WriteEmpty()
		{
			Write(GetDefaultDataSetInfo());
		}

		private DataSetInfo GetDefaultDataSetInfo()
		{
			// A major assembly version of 0 falls back to the latest schema version. Otherwise the
			// definition for the assembly's own version is used.
			VersionInfo version = new VersionInfo(Assembly.GetExecutingAssembly().GetName().Version.ToString());

			if (version.MajorVersion == 0)
			{
				version = _objectVersions.LatestVersion;
			}

			ObjectDefinition definition = _objectVersions.GetDefinition(version);

			return new DataSetInfo(version, definition);
		}

		public string ConnectionString
		{
			get
			{
				// Returns an empty string when no path has been set.
				return (_dataFilePath != null) ? _dataFilePath.ToString() : String.Empty;
			}
			set
			{
				// All three failures from building the path are reported with the same
				// empty-connection-string message.
				try
				{
					_dataFilePath = new FilePath(value);
				}
				catch (ArgumentOutOfRangeException e)
				{
					throw new DataAccessException(LogConstants.INFO_ADAPTER_CONNECTION_STRING_EMPTY, e);
				}
				catch (ArgumentNullException e)
				{
					throw new DataAccessException(LogConstants.INFO_ADAPTER_CONNECTION_STRING_EMPTY, e);
				}
				catch (DriveNotReadyException e)
				{
					throw new DataAccessException(LogConstants.INFO_ADAPTER_CONNECTION_STRING_EMPTY, e);
				}
			}
		}

		public DataSetInfo Read()
		{
			// This empty latest-version set is returned as is if the file has content but no
			// lines, or after a corrupt file has been moved aside.
			DataSetInfo dataSet = new DataSetInfo(_objectVersions.LatestVersion, _objectVersions.LatestObjectDefinition);

			bool defaultFormat = false;

			long size;
			// ForceNotCached reads a fresh size. A size of 0, or a failed lookup, skips reading
			// and returns the default data set.
			if (_dataFilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.ForceNotCached, out size) && size > 0)
			{
				// peek at the first line for a version header - files written before versioning existed have none
				// and are read in the earliest known format
				try
				{
					using (StreamReader sr = _fileAccessCommands.Read(_dataFilePath))
					{
						if (!sr.EndOfStream)
						{
							string versionHeaderLine = sr.ReadLine();

							if (versionHeaderLine != null && versionHeaderLine.StartsWith("version:") && _allNumeric.IsMatch(versionHeaderLine.Substring("version:".Length)))
							{
                                VersionInfo versionInfo = new VersionInfo(versionHeaderLine.Substring("version:".Length));
                                
                                // The reader is already past the header, so only row lines are
                                // parsed.
                                dataSet = GetDataSet(sr, versionInfo);
							}
							else
							{
								defaultFormat = true; // we didn't see a version header so we can assume it is in the default format
								LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FENRETO_CORRUPT, "The version header of " + _dataFilePath + " is missing or corrupt. Recreating the header.");
							}
						}
					}

					// try to get us the dataset again but in the default format because it didn't have a valid version header
					if (defaultFormat)
					{
						// The file is reopened because the first line was already consumed. This
						// time every line, including the unrecognised first one, is parsed as a
						// row of the earliest version.
						using (StreamReader sr = _fileAccessCommands.Read(_dataFilePath))
						{
							if (!sr.EndOfStream)
							{
								dataSet = GetDataSet(sr, _objectVersions.EarliestVersion);
							}

							sr.Close();
						}
					}
				}
				catch (IOException e)
				{
					// IOException, AccessViolationException and DataTransportException are logged
					// and wrapped without touching the file. Only other exception types reach the
					// backup branch below.
					LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_FILE_ADAPTER_READ_IO_ERROR);
					throw new DataAccessException(LogConstants.INFO_ADAPTER_READ_IO_ERROR, e);
				}
				catch (AccessViolationException e)
				{
					LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_FILE_ADAPTER_READ_ACCESS_ERROR);
					throw new DataAccessException(LogConstants.INFO_ADAPTER_READ_ACCESS_ERROR, e);
				}
				catch (DataTransportException e)
				{
					LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
					throw new DataAccessException(LogConstants.INFO_ADAPTER_READ_DATATRANSPORT_ERROR, e);
				}
				catch (Exception e)
				{
					// After a successful backup the original path is deleted, and Read returns the
					// data set held so far instead of failing. If the backup move fails, the
					// exception propagates.
					LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
					// back up corrupted files
					if (BackupFile(_dataFilePath))
					{
						// then delete the original because it got corrupted
						_dataFilePath.TryDelete();
					}
					else
					{
						throw;
					}
				}
			}
			else
			{
				return GetDefaultDataSetInfo();
			}

			return dataSet;
		}

		private DataSetInfo GetDataSet(StreamReader sr, VersionInfo versionInfo)
		{
            VersionInfo versionOnDisk = versionInfo;

            // The definition for the file's own version sets the column layout and the field count
            // used to split each line.
            ObjectDefinition definition = _objectVersions.GetDefinition(versionOnDisk);
            
            DataSetInfo dataSet = new DataSetInfo(versionOnDisk, definition);
            
            int numberOfProperties = definition.PropertyCount;
            
            while (!sr.EndOfStream)
            {
                // we don't want extra checks going on
                dataSet.EnforceConstraints = false;
                DataRow newRow = dataSet.ContentTable.NewRow();
                // Each remaining line becomes one row, and the field count bounds how the
                // formatter splits it.
                newRow.AddObjects(_fileFormatter.ParseLine(sr.ReadLine(), numberOfProperties));
                dataSet.ContentTable.Rows.Add(newRow);
            }
            return dataSet;
		}

		private bool BackupFile(IFullPath filePath)
		{
			// The backup sits in the same folder with extension cor. Any older backup is deleted
			// first so the move can take its place.
			IFilePath backup = filePath.Parent.ChildFileWithExtension(filePath.OriginalPath, "cor");

			if (backup.Exists)
			{
				backup.TryDelete();
			}

			// Moves the adapter's own data file, which is the same path the only caller passes in.
			if (_dataFilePath.TryMove(backup))
			{
				LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, "Backed up corrupt data file: " + backup);
				return true;
			}

			return false;
		}

		public DataCommand GetDeferredWrite(DataSetInfo dataSet)
		{
			// Builds the write without running it; the caller executes the returned command.
			return _fileAccessCommands.GetWriteCommand(_dataFilePath, dataSet, _fileFormatter);
		}

		public void Write(DataSetInfo dataSet)
		{
			try
			{
				// Exceptions other than the three caught below propagate unwrapped.
				_fileAccessCommands.Write(_dataFilePath, dataSet, _fileFormatter);
			}
			catch (IOException e)
			{
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_FILE_ADAPTER_READ_IO_ERROR);
                throw new DataAccessException(LogConstants.INFO_ADAPTER_WRITE_IO_ERROR, e);
            }
			catch (AccessViolationException e)
			{
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_FILE_ADAPTER_READ_ACCESS_ERROR);
                throw new DataAccessException(LogConstants.INFO_ADAPTER_READ_ACCESS_ERROR, e);
            }
			catch (DataTransportException e)
			{
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                throw new DataAccessException(LogConstants.INFO_ADAPTER_READ_DATATRANSPORT_ERROR, e);
            }
		}
	}
}
