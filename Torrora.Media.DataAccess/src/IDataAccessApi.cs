/*
 * Declares the cache policy values and the generic contract for reading, changing and committing
 * stored data objects of one type, TInfo. Several policy names are aliases sharing one of the
 * three numeric values, so code that compares policies cannot tell, for example, Load from
 * AttemptUpgrade, since both equal 0.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.DataAccess
{
	/// <summary>
	/// Cache refresh rule applied by RefreshCacheIfNecessary. The values are explicit, so do not
	/// renumber them.
	/// </summary>
	public enum DataAccessPolicy
	{
		GuaranteeAccuracyOfData = 0x00,
		BalancedPerformanceAndAccuracy = 0x01,
		GuaranteePerformance = 0x02,
		// Names the media sync engine (Torrora.Media.Sync) uses.
		Load = GuaranteeAccuracyOfData, AttemptUpgrade = GuaranteeAccuracyOfData, ReadOnly = BalancedPerformanceAndAccuracy,
		/// <summary>
		/// ReadOnly, IncludeExisting, ActionMetaDataExists and IgnoreMissingFiles all equal
		/// BalancedPerformanceAndAccuracy (1), so a switch on this enum may hold only one case
		/// label among them.
		/// </summary>
		IncludeExisting = BalancedPerformanceAndAccuracy, ActionMetaDataExists = BalancedPerformanceAndAccuracy,
		IgnoreMissingFiles = BalancedPerformanceAndAccuracy,
	}

	public interface IDataAccessApi<TInfo> : IDisposable
	{
		void RefreshDataObjectsFromDisk();
		IEnumerable<TInfo> GetDataObjects();
		IEnumerable<TInfo> GetDataObjects(DataAccessPolicy policy);
		void Clear();
		void Create();
		bool AddDataObject(TInfo dataObject);
		void Commit();
		bool Remove(long id);
		bool RemoveFromTransactionFile(long id, char type);
		bool Update(long id, char type, TInfo dataObject);
		void Bind(string connectionString);
		DataSetInfo CacheAsDataSet();
		int GetCount(DataAccessPolicy policy);
		DataCommand GetCommitCommand();
		bool IsDataAtCurrentVersion();
		bool NewDataLoaded { get; }
		VersionInfo CurrentDataVersion { get; }
		void EnsureDataHasBeenLoadedFromDisk();
	}
}
