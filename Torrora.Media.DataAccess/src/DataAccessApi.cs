/*
 * Keeps an in-memory DataSetInfo for one info type and maps its rows to and from TInfo objects by
 * reflection, using the DataSchema's property names as both column names and property names. Reads
 * go through RefreshCacheIfNecessary, which reloads from IDataPersistence as the DataAccessPolicy
 * demands. Writes (AddDataObject, Remove, Update) change only the cached table until Commit, or
 * the command from GetCommitCommand, saves it. The constructor calls Create, so the cache starts
 * as an empty table rather than null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.DataAccess
{
	public class DataAccessApi<TInfo> : DisposableBase, IDataAccessApi<TInfo>
	{
		private readonly IDataPersistence _dataPersistence;
		private readonly DataSchema _dataSchema;
		/// <summary>
		/// This is the working copy that every method reads or edits. Create and each reload from
		/// disk replace it wholesale, so edits not yet committed are lost on a reload.
		/// </summary>
		private DataSetInfo _cache;
		protected InfoType _dataObjectType;

		public DataAccessApi(IDataPersistence dataPersistence, DataSchema dataSchema, InfoType type)
		{
			_dataPersistence = dataPersistence;
			_dataSchema = dataSchema;
			_dataObjectType = type;
			Create();
		}

		public void RefreshDataObjectsFromDisk()
		{
			_cache = _dataPersistence.Read(_dataObjectType);
			// Nothing resets this to false, not even Clear, so EnsureDataHasBeenLoadedFromDisk
			// reads the disk at most once.
			ContainsInfoLoadedFromDisk = true;
		}

		private void RefreshCacheIfNecessary(DataAccessPolicy policy)
		{
			// Reset on every call, so NewDataLoaded reports only whether this call reloaded.
			NewDataLoaded = false;
			// Accuracy reloads every time. Balanced reloads only when the cache is missing or
			// empty: 0 rows triggers a reload, while 5 rows are served from memory. Performance
			// never reloads.
			if (policy == DataAccessPolicy.GuaranteeAccuracyOfData ||
			    (_cache == null ||
			    _cache.ContentTable.Rows.Count == 0) && policy == DataAccessPolicy.BalancedPerformanceAndAccuracy)
			{
				RefreshDataObjectsFromDisk();
				NewDataLoaded = true;
			}
			else if (_cache == null && policy == DataAccessPolicy.GuaranteePerformance)
			{
				// Performance mode will not read the disk, so a missing cache is an error here
				// rather than a cue to load.
				throw new DataAccessException("The cache is not initialized.", null);
			}
		}

		public IEnumerable<TInfo> GetDataObjects()
		{
			return GetDataObjects(DataAccessPolicy.BalancedPerformanceAndAccuracy);
		}

		/// <summary>
		/// As an iterator this runs lazily: the refresh and all reflection happen only once
		/// enumeration starts, and each row becomes a new object as it is yielded.
		/// </summary>
		public IEnumerable<TInfo> GetDataObjects(DataAccessPolicy policy)
		{
			RefreshCacheIfNecessary(policy);

			Type type = typeof(TInfo);
			// Uses the definition for the version the cache was loaded at, so rows read from an
			// older file map through their own column set.
			ObjectDefinition definition = _dataSchema.GetObjectVersions(_dataObjectType).GetDefinition(_cache.Version);

			foreach (DataRow row in _cache.ContentTable.Rows)
			{
				TInfo info;

				try
				{
					// TInfo needs a parameterless constructor.
					info = (TInfo) type.InvokeMember("ctor", BindingFlags.CreateInstance, null, null, null);
				}
				catch (MissingMethodException e)
				{
					throw new DataAccessException("You must implement a constructor with no params for your info objects!", e);
				}

				try
				{
					BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
					                     BindingFlags.SetField;

					foreach (string fieldName in definition.PropertyNames)
					{
						// A name with no matching instance property, public or non-public, is
						// skipped. A property whose column is absent makes the row indexer throw
						// ArgumentException, which the first catch below reports.
						PropertyInfo propInfo = type.GetProperty(fieldName, flags);
						if (propInfo != null)
						{
							var value = row[fieldName];
							// DBNull becomes the property type's default, e.g. 0 for int, false
							// for bool and null for reference types.
							value = ((object) DBNull.Value).Equals(value) ? GetDefaultValueForType(propInfo.PropertyType) : value;
							propInfo.SetValue(info, value, flags, null, null, CultureInfo.InvariantCulture);
						}
					}
				}
				catch (ArgumentException e)
				{
					throw new DataAccessException(
						"Check that the data set is of the correct info type and that all column name matches the corresponding info property name",
						e);
				}
				catch (Exception e)
				{
					throw new DataAccessException(
						"Check that the type of this property can be assigned from the type specified in the data schema", e);
				}

				yield return info;
			}
		}

		/// <summary>
		/// Drops every cached row, committed or not, by building a fresh empty table. Nothing
		/// changes on disk until Commit.
		/// </summary>
		public void Clear()
		{
			Create();
		}

		public void Create()
		{
			VersionInfo version = new VersionInfo(Assembly.GetExecutingAssembly().GetName().Version.ToString(), true);
			if (version.MajorVersion == 0)
			{
				version = _dataSchema.GetLatestObjectVersion(_dataObjectType);
			}

			ObjectDefinition definition = _dataSchema.GetLatestObjectDefinition(_dataObjectType);

			_cache = new DataSetInfo(version, definition);
		}

		public bool AddDataObject(TInfo dataObject)
		{
			ValidateDataSetExists();
			// Adds are refused while the cache holds data from an older schema version, because
			// the row is built from the latest definition.
			ValidateVersionUpToDate();

			ObjectDefinition definition = _dataSchema.GetLatestObjectDefinition(_dataObjectType);

			int i = 0;
			Type type = typeof (TInfo);
			object[] values = new object[definition.PropertyCount];

			foreach (string fieldName in definition.PropertyNames)
			{
				// Reads each property in definition order. Rows.Add maps the array by column
				// position, so the table's columns must follow the same order.
				values[i++] = type.InvokeMember(fieldName, BindingFlags.GetProperty, null, dataObject, null);
			}

			_cache.ContentTable.Rows.Add(values);

			// Reaching this line always means true; failures surface as exceptions from
			// validation, reflection or the table.
			return true;
		}

		public void Commit()
		{
			ValidateDataSetExists();
			_dataPersistence.Commit(_dataObjectType, _cache);
		}

		public bool Remove(long id)
		{
			ValidateDataSetExists();

			DataTable cacheTable = _cache.ContentTable;

			if (cacheTable.PrimaryKey != null)
			{
				DataRow row = cacheTable.Rows.Find(id);

				if (row != null)
				{
					// Delete marks a loaded row as deleted rather than dropping it, while a row
					// added since the table last accepted changes is removed at once.
					row.Delete();

					return true;
				}
			}

			return false;
		}

		public bool RemoveFromTransactionFile(long id, char type)
		{
			ValidateDataSetExists();

			DataTable cacheTable = _cache.ContentTable;

			// Searches only a two-column key of id and type character, passing the values in
			// key-column order.
			if (cacheTable.PrimaryKey != null && cacheTable.PrimaryKey.Length == 2)
			{
				DataRow row = cacheTable.Rows.Find(new object[] {id, type});

				if (row != null)
				{
					row.Delete();

					return true;
				}
			}

			return false;
		}

		public bool Update(long id, char type, TInfo dataObject)
		{
			// Deletes first and adds only if a row matched. With no match it returns false and
			// adds nothing.
			return RemoveFromTransactionFile(id, type) && AddDataObject(dataObject);
		}

		public void Bind(string connectionString)
		{
			_dataPersistence.SetConnectionString(_dataObjectType, connectionString);
		}

		public DataSetInfo CacheAsDataSet()
		{
			// Returns the live cache, so changes a caller makes to it affect this instance.
			return _cache;
		}

		public int GetCount(DataAccessPolicy policy)
		{
			RefreshCacheIfNecessary(policy);

			return _cache != null ? _cache.ContentTable.Rows.Count : 0;
		}

		public DataCommand GetCommitCommand()
		{
			ValidateDataSetExists();

			return _dataPersistence.GetCommitCommand(_dataObjectType, _cache);
		}

		public bool IsDataAtCurrentVersion()
		{
			ValidateDataSetExists();
            
            VersionInfo currentAppVersion = _dataSchema.GetLatestObjectVersion(_dataObjectType);

            // True when the cache version is the latest or newer. Data loaded at an older version
            // makes AddDataObject throw.
            return _cache.Version >= currentAppVersion;
		}

		public VersionInfo CurrentDataVersion
		{
			get { return _cache.Version; }
		}

		public bool NewDataLoaded { get; private set; }

		public bool ContainsInfoLoadedFromDisk { get; private set; }

		public void EnsureDataHasBeenLoadedFromDisk()
		{
			if (!ContainsInfoLoadedFromDisk)
			{
				RefreshDataObjectsFromDisk();
			}
		}

		private void ValidateDataSetExists()
		{
			if (_cache == null)
			{
				throw new InvalidOperationException(LogConstants.DATA_ACCESS_API_VALIDATE_DATASET_EXISTS);
			}
		}

		private void ValidateVersionUpToDate()
		{
			if (!IsDataAtCurrentVersion())
			{
				throw new InvalidOperationException(LogConstants.DATA_ACCESS_API_VALIDATE_VERSION_IS_UP_TO_DATE);
			}
		}
		
		private void ValidateHasIndex(ObjectDefinition definition)
		{
		    if (!definition.HasIndex)
		    {
				throw new InvalidOperationException(LogConstants.DATA_ACCESS_API_VALIDATE_HAS_INDEX);
			}
		}

		private object GetDefaultValueForType(Type type)
		{
			return (type.IsValueType) ? Activator.CreateInstance(type) : null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Also disposes the persistence object passed to the constructor, so that object
				// should not be used after this instance is disposed.
				_dataPersistence.Dispose();
				_cache.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
