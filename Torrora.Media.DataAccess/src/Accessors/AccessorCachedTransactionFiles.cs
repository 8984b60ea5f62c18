/*
 * Caches one sync-transaction data accessor per file path, keyed by the path's OriginalPath. The
 * accessor is created on first request from a DataAccessFactory store and reflection.
 * GetDataAccess and Clear touch the dictionary only under _transactionDataAccessLock. Dispose
 * disposes and removes each cached accessor, then nulls the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.DataAccess.Accessors
{
public class AccessorCachedTransactionFiles : DisposableBase
{
    private readonly object _transactionDataAccessLock = new object();
    private IDictionary<string, ISyncTransactionDataAccess> _transactionFiles = new Dictionary<string, ISyncTransactionDataAccess>();

    /// <summary>
    /// T only matters the first time a path is requested. A later call with a different T returns
    /// whatever instance was cached first for that OriginalPath.
    /// </summary>
    public ISyncTransactionDataAccess GetDataAccess<T>(IFilePath filePath, IFolderPath mediaRootPath) where T:SyncTransactionDataAccess
    {
        ISyncTransactionDataAccess syncTransactionsDataAccess;

        lock (_transactionDataAccessLock)
        {
            if (_transactionFiles.ContainsKey(filePath.OriginalPath))
                syncTransactionsDataAccess = _transactionFiles[filePath.OriginalPath];
            else
            {
                // The cache is keyed by OriginalPath, but the store is opened with
                // filePath.ToString().
                var dataAccess = DataAccessFactory.GetDataAccess<SyncTransactionInfo>(InfoType.SyncTransactions, filePath.ToString());
                // T must have a public constructor taking (data access, file path, this cache,
                // media root). Otherwise Activator.CreateInstance throws and nothing is cached.
                var transationDataAccess = (T)Activator.CreateInstance(typeof(T), dataAccess, filePath, this, mediaRootPath);
                _transactionFiles.Add(filePath.OriginalPath, transationDataAccess);

                syncTransactionsDataAccess = transationDataAccess;
            }
        }

        return syncTransactionsDataAccess;
    }
    
    /// <summary>
    /// Removes every entry whose runtime type is T, derives from T or implements T. The removed
    /// accessors are not disposed by this method.
    /// </summary>
    public void Clear<T>()
    {
        lock (_transactionDataAccessLock)
        {
            // Keys are collected into a list first, because removing entries while enumerating the
            // dictionary would throw.
            var keysToRemove = (from p in _transactionFiles
                                where typeof (T).IsAssignableFrom(p.Value.GetType())
                                select p.Key).ToList();
            foreach (string keyToRemove in keysToRemove)
            {
                _transactionFiles.Remove(keyToRemove);
            }
        }
    }


    protected override void Dispose(bool disposing)
    {
        if (disposing && _transactionFiles != null)
        {
            // Keys are copied out for the same reason: the loop removes entries as it goes.
            var keys = new List<string>(_transactionFiles.Keys);
            foreach (var key in keys)
            {
                _transactionFiles[key].Dispose();
                _transactionFiles.Remove(key);
            }
            _transactionFiles = null;
        }
        base.Dispose(disposing);
    }
}
}
