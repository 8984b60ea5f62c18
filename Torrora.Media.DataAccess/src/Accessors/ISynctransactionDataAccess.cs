/*
 * Declares access to synced-item records: reads whose freshness follows a DataAccessPolicy,
 * additions with or without a parent media reference, removal and update by id, and persistence
 * through Commit or through a DataCommand from GetTransactionFileCommand. It also exposes the
 * underlying DataSetInfo and the transaction file and backup paths, and is disposable.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.DataAccess.Accessors
{
	public interface ISyncTransactionDataAccess : IDisposable
	{
		IDictionary<IMediaRef, ISyncedItem> GetSyncedItems(DataAccessPolicy policy);
		IList<T> GetSyncedIds<T>(DataAccessPolicy policy) where T : IntegerMediaId;
		bool Add(Type type, IMediaRef mediaId, IFullPath fullPath, long fileSize, long compressedSize, string sourceSignature);
		bool Add(Type type, IMediaRef mediaId, IMediaRef parentMediaId, IFullPath fullPath, long fileSize, long compressedSize, string sourceSignature);
		bool Remove(IMediaRef id);
		bool Update(IntegerMediaId id, SyncTransactionInfo info);
		DataCommand GetTransactionFileCommand();
		void Clear();
		void Create();
		void Commit();
		int GetSyncedItemCount(DataAccessPolicy policy);
		DataSetInfo DataSet { get; }
        IFilePath TransactionFilePath { get; }
	    IFilePath TransactionFileBackupPath { get; }
        IList<IFullPath> GetPathsForMediaSource(MediaSource mediaSource);
	}
}
