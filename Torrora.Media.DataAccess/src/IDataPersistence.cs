/*
 * Declares per-info-type storage: set where a type's data lives, read its data set, commit it now,
 * or get a command that commits it later.
 */
using System;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.DataAccess
{
	public interface IDataPersistence : IDisposable
	{
		void SetConnectionString(InfoType infoType, string connectionString);
		DataSetInfo Read(InfoType infoType);
		void Commit(InfoType infoType, DataSetInfo dataSet);
		DataCommand GetCommitCommand(InfoType type, DataSetInfo cache);
	}
}
