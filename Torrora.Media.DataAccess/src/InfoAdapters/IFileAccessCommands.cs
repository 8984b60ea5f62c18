/*
 * Declares writing a data set to a file through a formatter, either now or as a returned command,
 * and opening a file for reading.
 */
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.DataAccess.InfoAdapters
{
	public interface IFileAccessCommands
	{
        void Write(IFilePath filePath, DataSetInfo dataSetInfo, IFileFormatter fileFormatter);
        StreamReader Read(IFilePath filePath);
        DataCommand GetWriteCommand(IFilePath path, DataSetInfo info, IFileFormatter formatter);
    }
}
