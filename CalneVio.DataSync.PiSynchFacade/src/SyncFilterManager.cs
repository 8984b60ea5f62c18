/*
 * Manages the filter list that the sync SDK keeps for the contract of one profile component,
 * wrapping SDK filters and fields in FilterInfo and FilterFieldInfo objects. Most SDK work is
 * passed to the engine's EnqueueTaskSynchronous, and the filter list, filterable fields and custom
 * filter types are loaded lazily and cached. The constructor loads and remaps the filters, then
 * derives FilterCombiningRule from the operators of the user's filters. AddFilter and UpdateFilter
 * apply that rule, and SaveFilters writes the list and drops the cached copy so the next access
 * reloads it. Two internal filters, recognised by their Creator name, are kept for Calendar and
 * Tasks and are rebuilt when the SDK cannot remap them.
 */
using System;
using System.Collections.Generic;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Contracts;
using CalneVio.Services.Logging;

namespace CalneVio.DataSync.PiSynchFacade
{
    public class SyncFilterManager
    {
        #region Nested Types

        /// <summary>
        /// Specifies how filtering rules are combined when filtering device data.
        /// </summary>
        public enum FilterRule
        {
            /// <summary>
            /// SatisfyAll specifies that the resulting data set will satisfy all of the defined filter conditions.
            /// </summary>
            SatisfyAll,
            /// <summary>
            /// SatisfyAny specifies that the resulting data set will satisfy any of the defined filter conditions.
            /// </summary>
            SatisfyAny
        };

        #endregion Nested Types

        #region Private Constants

        /// <summary>
        /// Creator names that mark the two internal filters; lookups and HasRegularFilters match
        /// them by exact string comparison.
        /// </summary>
        private const string FutureEventFilterName = "SyncOnlyFutureEvents";
        private const string PendingTaskFilterName = "SyncOnlyPendingTasks";

        /// <summary>
        /// A field's id is the low 16 bits of its flags; for example flags 0x000A0008 &amp; 0xFFFF
        /// gives 8, which matches StartDateFieldId.
        /// </summary>
        private const int FieldIdMask = 0xFFFF;
        /// <summary>
        /// StartTime and DateDone ids are fallbacks, used only when StartDate or CompletedDate is
        /// not among the filterable fields.
        /// </summary>
        private const int StartDateFieldId = 8;
        private const int StartTimeFieldId = 10;
        private const int CompletedFieldId = 205;
        private const int CompletedDateFieldId = 201;
        private const int DateDoneFieldId = 203;

        #endregion Private Constants

        #region Private Properties

        /// <summary>
        /// Only assigned false, in the constructor; passed to the SDK when listing fields,
        /// remapping and saving.
        /// </summary>
        private bool ApplyFiltersToDevice { get; set; }
        private SynchProfile _profile = null;
        private iAnywhere.SyncApi.SyncObject _syncObject_ = null;
        private SynchEngine _engine = null;
        private SynchConfigurationBase _configBase = null;

        #endregion Private Properties

        #region Public Properties

        /// <summary>
        /// Sets the AND/OR operator that AddFilter and UpdateFilter give non-internal filters;
        /// changing it does not alter filters already in the list.
        /// </summary>
        public FilterRule FilterCombiningRule = FilterRule.SatisfyAll;

        #endregion Public Properties

        #region Private Fields

        /// <summary>
        /// Null means not loaded; after the first load it stays set, as an empty list if the load
        /// failed.
        /// </summary>
        private List<FilterFieldInfo> _filterableFields = null;
        /// <summary>
        /// Cleared by SaveFilters so the next read fetches the saved list from the SDK.
        /// </summary>
        private FilterList _syncSdkFilterList = null;
        private List<string> _customFilterTypes = null;

        #endregion Private Fields

        #region Constructors And Destructors

        internal SyncFilterManager(SynchConfigurationBase configBase, SynchEngine engine, SynchProfile profile, iAnywhere.SyncApi.SyncObject syncObject_)
        {
            _configBase = configBase;
            _engine = engine;
            _profile = profile;
            _syncObject_ = syncObject_;

            //
            // Step 1. Load filters
            //
            ApplyFiltersToDevice = false;
            FilterCombiningRule = FilterRule.SatisfyAll;
            // Loading with remap true means a failed remap yields an empty list, and the rule then
            // stays SatisfyAll.
            var filterList = GetFilters(true);

            //
            // Step 2. Distinguish 'OR' rule among non-internal filters
            //
            foreach (var filterInfo in filterList)
            {
                // The first user filter joined with OR switches the rule to SatisfyAny, for
                // example internal AND plus user OR gives SatisfyAny. Internal filters are skipped
                // because they are always given AND.
                if (filterInfo != null && !filterInfo.Internal && (filterInfo.SyncSdkFilter.AndOrOperator == Filter.eAndOrOperators.OR))
                {
                    FilterCombiningRule = FilterRule.SatisfyAny;
                    break;
                }
            }
        }

        #endregion Constructors And Destructors

        #region Public Properties

        /// <summary>
        /// Gets a list of filterable fields on the given device.
        /// </summary>
        public List<FilterFieldInfo> FilterableFields
        {
            get
            {
                if (_filterableFields == null)
                {
                    List<iAnywhere.SyncApi.General.FilterField> syncSdkFilterableFields = null;

                    // The whole lookup, retry included, runs as one engine task.
                    _engine.EnqueueTaskSynchronous(delegate()
                    {
                        try
                        {
                            var contract = _profile.GetContract(_configBase.Component);
                            // The as cast turns a result that is not a List<FilterField> into
                            // null, which is handled like an empty result.
                            syncSdkFilterableFields = _syncObject_.GetFilterableFieldsForContract(contract, ApplyFiltersToDevice) as List<iAnywhere.SyncApi.General.FilterField>;
                            if (syncSdkFilterableFields == null || syncSdkFilterableFields.Count <= 0)
                            {
                                LogService.Logger.Warn("Received no filterable fields from SyncObject. Try refreshing field mapping.");
                                // One retry: the field mapping is fetched again and the fields are
                                // requested a second time.
                                _syncObject_.GetFieldMapping(contract, 5, false);
                                syncSdkFilterableFields = _syncObject_.GetFilterableFieldsForContract(contract, ApplyFiltersToDevice) as List<iAnywhere.SyncApi.General.FilterField>;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions are logged and treated as no fields, so callers get an
                            // empty list rather than an exception.
                            LogService.Logger.Error("Failed to get filterable fields", ex);
                            syncSdkFilterableFields = null;
                        }
                        if (syncSdkFilterableFields == null || syncSdkFilterableFields.Count <= 0)
                        {
                            LogService.Logger.ErrorFormat("No filterable fields are available for {0} {1}",_configBase.TargetEndpoint, _configBase.Component);
                        }
                    });

                    // Built and cached even when empty, so a failed load is not retried for this
                    // instance.
                    _filterableFields = new List<FilterFieldInfo>();
                    if (syncSdkFilterableFields != null)
                    {
                        foreach (var syncSdkFilterableField in syncSdkFilterableFields)
                        {
                            _filterableFields.Add(new FilterFieldInfo(syncSdkFilterableField));
                        }
                    }
                }
                return _filterableFields;
            }
        }

        /// <summary>
        /// Gets the filterable field whose id equal to the given field index..
        /// </summary>
        public FilterFieldInfo GetFilterableField(int fieldId)
        {
            foreach (FilterFieldInfo field in FilterableFields)
            {
                // Compares only the masked id bits and returns the first match, or null when none
                // matches.
                if ((field.SyncSdkFilterField.GetFlags() & FieldIdMask) == fieldId)
                {
                    return field;
                }
            }
            return null;
        }

        internal FilterList SyncSdkFilterList
        {
            get
            {
                // A null result from the SDK is not cached, so each access asks again until a list
                // is returned.
                if (_syncSdkFilterList == null)
                {
                    var contract = _profile.GetContract(_configBase.Component);

                    _engine.EnqueueTaskSynchronous(delegate()
                    {
                        _syncSdkFilterList = _syncObject_.GetFilterList(contract);
                    });
                }
                return _syncSdkFilterList;
            }
        }

        /// <summary>
        /// With remapFilters true the list is remapped first and an empty result is returned if
        /// that fails; with false it is read as is. Each call creates new FilterInfo wrappers.
        /// </summary>
        public List<FilterInfo> GetFilters(bool remapFilters)
        {
            var filters = new List<FilterInfo>();
            if (SyncSdkFilterList != null)
            {
                if (!remapFilters || RemapFilters())
                {
                    foreach (Filter filter in SyncSdkFilterList)
                    {
                        filters.Add(new FilterInfo(filter));
                    }
                }
            }
            return filters;
        }

        /// <summary>
        /// Returns false when no list is loaded. Otherwise it succeeds if the list is empty or the
        /// SDK remaps it. Failing that, when the component's internal filter exists it is rebuilt,
        /// and the SDK remap must then succeed only if user filters remain.
        /// </summary>
        internal bool RemapFilters()
        {
            bool success = false;
            if (SyncSdkFilterList != null)
            {
                _engine.EnqueueTaskSynchronous(delegate()
                {
                    try
                    {
                        success = true;
                        if ((SyncSdkFilterList.Count > 0) && (!SyncSdkFilterList.RemapFilters(ApplyFiltersToDevice)))
                        {
                            success = false;
                            // Example: a Calendar list holding only the future-event filter fails
                            // the SDK remap and is rebuilt here. HasRegularFilters then returns
                            // false, so success is true without a second remap.
                            if (HasSpecializedFilters() && RemapSpecializedFilters())
                            {
                                // The rebuild calls SaveFilters, which clears the cached list, so
                                // SyncSdkFilterList here is a freshly loaded list.
                                success = (!HasRegularFilters() || SyncSdkFilterList.RemapFilters(ApplyFiltersToDevice));
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LogService.Logger.Error(ex);
                    }
                });
                if (!success)
                {
                    LogService.Logger.Error("Failed to refresh filters based on the selected app ID");
                }
            }
            return success;
        }

        /// <summary>
        /// Values outside the two enum members map to Unknown.
        /// </summary>
        internal Filter.eAndOrOperators FilterRuleToSyncSdkAndOrOperator(FilterRule filterRule)
        {
            switch (filterRule)
            {
                case FilterRule.SatisfyAny:
                    return Filter.eAndOrOperators.OR;
                case FilterRule.SatisfyAll:
                    return Filter.eAndOrOperators.AND;
            }
            return Filter.eAndOrOperators.Unknown;
        }

        /// <summary>
        /// The new filter carries only the contract id; it is not in the list until AddFilter
        /// inserts it.
        /// </summary>
        public FilterInfo CreateFilter()
        {
            Filter syncSdkFilter = null;
            _engine.EnqueueTaskSynchronous(delegate()
            {
                syncSdkFilter = new Filter(_profile.GetContractId(_configBase.Component));
            });
            return new FilterInfo(syncSdkFilter);
        }

        public bool AddFilter(FilterInfo filterInfo, int index)
        {
            if (filterInfo != null && SyncSdkFilterList != null)
            {
                bool result = false;
                _engine.EnqueueTaskSynchronous(delegate()
                {
                    // Internal filters always get AND, whatever FilterCombiningRule says, which is
                    // also why the constructor ignores them when deriving the rule.
                    if (filterInfo.Internal)
                    {
                        filterInfo.SyncSdkFilter.AndOrOperator = Filter.eAndOrOperators.AND;
                    }
                    else
                    {
                        filterInfo.SyncSdkFilter.AndOrOperator = FilterRuleToSyncSdkAndOrOperator(FilterCombiningRule);
                    }
                    // Nothing is persisted until SaveFilters.
                    result = SyncSdkFilterList.InsertFilter(index, filterInfo.SyncSdkFilter);
                });
                return result;
            }
            return false;
        }

        /// <summary>
        /// Finds the filter by comparing SDK filter objects with == and deletes the first match;
        /// returns false when nothing matches or an input is null.
        /// </summary>
        public bool DeleteFilter(FilterInfo filterInfo)
        {
            if (filterInfo != null && SyncSdkFilterList != null)
            {
                bool result = false;
                _engine.EnqueueTaskSynchronous(delegate()
                {
                    for (int i = 0; i < SyncSdkFilterList.Count; ++i)
                    {
                        if (SyncSdkFilterList.GetFilterAtIndex(i) == filterInfo.SyncSdkFilter)
                        {
                            result = SyncSdkFilterList.DeleteFilter(i);
                            return;
                        }
                    }
                });
                return result;
            }
            return false;
        }

        /// <summary>
        /// Same operator rule as AddFilter; the filter at index is replaced through ModifyFilter.
        /// </summary>
        public bool UpdateFilter(FilterInfo filterInfo, int index)
        {
            if (filterInfo != null && SyncSdkFilterList != null)
            {
                bool result = false;
                _engine.EnqueueTaskSynchronous(delegate()
                {
                    if (filterInfo.Internal)
                    {
                        filterInfo.SyncSdkFilter.AndOrOperator = Filter.eAndOrOperators.AND;
                    }
                    else
                    {
                        filterInfo.SyncSdkFilter.AndOrOperator = FilterRuleToSyncSdkAndOrOperator(FilterCombiningRule);
                    }
                    result = SyncSdkFilterList.ModifyFilter(index, filterInfo.SyncSdkFilter);
                });
                return result;
            }
            return false;
        }

        public bool DeleteAllFilters()
        {
            if (SyncSdkFilterList != null)
            {
                bool result = true;
                _engine.EnqueueTaskSynchronous(delegate()
                {
                    // Always deletes index 0; the loop stops at the first failed delete because
                    // the count would not drop and the loop would never end.
                    while (SyncSdkFilterList.Count > 0)
                    {
                        if (!SyncSdkFilterList.DeleteFilter(0))
                        {
                            LogService.Logger.ErrorFormat("Failed to delete filter");
                            result = false;
                            break;
                        }
                    }
                });
                return result;
            }
            return false;
        }

        /// <summary>
        /// Sets the contract's ApplyFiltersToDefaultSyncApp, remaps a non-empty list, saves it and
        /// clears the cache; returns true in every case.
        /// </summary>
        public bool SaveFilters()
        {
            _engine.EnqueueTaskSynchronous(delegate()
            {
                Contract syncSdkContract = _profile.GetContract(_configBase.Component);
                syncSdkContract.ApplyFiltersToDefaultSyncApp = ApplyFiltersToDevice;
                if (SyncSdkFilterList.Count > 0)
                {
                    SyncSdkFilterList.RemapFilters(ApplyFiltersToDevice);
                }
                SyncSdkFilterList.Save();
                // Dropping the cached list makes the next SyncSdkFilterList read reload it, which
                // the remove loops rely on to see their deletions.
                _syncSdkFilterList = null;
            });
            return true;
        }

        public List<string> CustomFilterTypes
        {
            get
            {
                // Loaded once per instance and stays null while no filter list is available.
                if (_customFilterTypes == null)
                {
                    if (SyncSdkFilterList != null)
                    {
                        _engine.EnqueueTaskSynchronous(delegate()
                        {
                            _customFilterTypes = SyncSdkFilterList.ListCustomFilters();
                        });
                    }
                }
                return _customFilterTypes;
            }
        }

        /// <summary>
        /// Prefers the start-date field and falls back to start-time; null when neither is
        /// filterable.
        /// </summary>
        public FilterFieldInfo GetStartDateField()
        {
            FilterFieldInfo fieldInfo = GetFilterableField(StartDateFieldId);
            if (fieldInfo == null)
            {
                fieldInfo = GetFilterableField(StartTimeFieldId);
            }
            return fieldInfo;
        }

        public FilterFieldInfo GetCompletedField()
        {
            return GetFilterableField(CompletedFieldId);
        }

        /// <summary>
        /// Prefers the completed-date field and falls back to date-done; null when neither is
        /// filterable.
        /// </summary>
        public FilterFieldInfo GetCompletedDateField()
        {
            FilterFieldInfo fieldInfo = GetFilterableField(CompletedDateFieldId);
            if (fieldInfo == null)
            {
                fieldInfo = GetFilterableField(DateDoneFieldId);
            }
            return fieldInfo;
        }

        public FilterInfo GetFutureEventFilter()
        {
            // Reads without remapping: with true, a failed SDK remap would call
            // HasSpecializedFilters, which calls this method again, recursing without end.
            List<FilterInfo> filterList = GetFilters(false);
            if (filterList != null)
            {
                foreach (FilterInfo filter in filterList)
                {
                    if (filter.Creator == FutureEventFilterName)
                    {
                        return filter;
                    }
                }
            }
            return null;
        }

        public bool CreateFutureEventFilter()
        {
            // Only Calendar may hold this filter; other components log and return false without
            // touching the list.
            if (_configBase.Component != PiCategory.Calendar)
            {
                LogService.Logger.ErrorFormat("Error: creating {0} filter for {1} is not allowed", FutureEventFilterName, _configBase.Component);
                return false;
            }

            // Removing first keeps at most one such filter. The removal is already saved, so if a
            // later step fails, no future-event filter remains.
            RemoveFutureEventFilter();
            FilterInfo filter = CreateFilter();
            filter.Creator = FutureEventFilterName;
            // Marked internal so AddFilter gives it AND and the constructor leaves it out when
            // deriving the rule.
            filter.Internal = true;
            var filterField = GetStartDateField();
            if (filterField == null)
            {
                LogService.Logger.Error("Failed to get \"StartDate\" field");
                return false;
            }
            filter.SetField(filterField, FilterInfo.FilteringMethod.ByDateTime);
            // Condition is start date IsAfter DateTime.Today, the current date at midnight, with
            // FromCurrentOperand set.
            filter.FieldOperator = new FilterOperatorInfo(FilterOperatorInfo.FieldOperator.IsAfter, FilterOperatorInfo.FieldValueOperator.None);
            filter.DateTimeFromOperand = System.DateTime.Today;
            filter.FromCurrentOperand = true;
            // Inserted at index 0 and saved at once; SaveFilters is not called when AddFilter
            // fails.
            if (!AddFilter(filter, 0) || !SaveFilters())
            {
                LogService.Logger.ErrorFormat("Failed to create or save {0} filter", FutureEventFilterName);
                return false;
            }
            return true;
        }

        public bool RemoveFutureEventFilter()
        {
            FilterInfo filter = GetFutureEventFilter();
            // Loops because the list may hold more than one such filter, and each deletion is
            // saved. The reload that SaveFilters triggers lets the next lookup see the shorter
            // list. Returns true at once when none exists.
            while (filter != null)
            {
                if (!DeleteFilter(filter) || !SaveFilters())
                {
                    LogService.Logger.ErrorFormat("Failed to delete {0} filter", FutureEventFilterName);
                    return false;
                }
                filter = GetFutureEventFilter();
            }
            return true;
        }

        public FilterInfo GetPendingTaskFilter()
        {
            List<FilterInfo> filterList = GetFilters(false);
            if (filterList != null)
            {
                foreach (FilterInfo filter in filterList)
                {
                    if (filter.Creator == PendingTaskFilterName)
                    {
                        return filter;
                    }
                }
            }
            return null;
        }

        public bool CreatePendingTaskFilter()
        {
            if (_configBase.Component != PiCategory.Tasks)
            {
                LogService.Logger.ErrorFormat("Error: creating {0} filter for {1} is not allowed", PendingTaskFilterName, _configBase.Component);
                return false;
            }

            // Same pattern as the future-event filter: Tasks only, and any existing pending-task
            // filters are removed and saved first.
            RemovePendingTaskFilter();
            FilterInfo filter = CreateFilter();
            filter.Creator = PendingTaskFilterName;
            filter.Internal = true;
            var filterField = GetCompletedField();
            // A Completed field is preferred and tested for equality with false; without it, the
            // completed-date field is compared with IsBefore today, and with neither the method
            // fails.
            if (filterField != null)
            {
                filter.SetField(filterField, FilterInfo.FilteringMethod.ByExtendedBoolean);
                filter.FieldOperator = new FilterOperatorInfo(FilterOperatorInfo.FieldOperator.IsEqual, FilterOperatorInfo.FieldValueOperator.None);
                filter.BoolOperand = false;
            }
            else
            {
                filterField = GetCompletedDateField();
                if (filterField != null)
                {
                    filter.SetField(filterField, FilterInfo.FilteringMethod.ByDateTime);
                    filter.FieldOperator = new FilterOperatorInfo(FilterOperatorInfo.FieldOperator.IsBefore, FilterOperatorInfo.FieldValueOperator.None);
                    filter.DateTimeFromOperand = System.DateTime.Today;
                    filter.FromCurrentOperand = true;
                }
                else
                {
                    LogService.Logger.Error("Failed to get \"Completed\" or \"CompletedDate\" field");
                    return false;
                }
            }

            if (!AddFilter(filter, 0) || !SaveFilters())
            {
                LogService.Logger.ErrorFormat("Failed to create or save {0} filter", PendingTaskFilterName);
                return false;
            }
            return true;
        }

        public bool RemovePendingTaskFilter()
        {
            FilterInfo filter = GetPendingTaskFilter();
            // Same loop as RemoveFutureEventFilter: deletes and saves each match until none is
            // found, returning false at the first failure.
            while (filter != null)
            {
                if (!DeleteFilter(filter) || !SaveFilters())
                {
                    LogService.Logger.ErrorFormat("Failed to delete {0} filter", PendingTaskFilterName);
                    return false;
                }
                filter = GetPendingTaskFilter();
            }
            return true;
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Returns true if there is at least one filter that isn't custom or internal
        /// </summary>
        /// <remarks>
        /// Custom filters should be handled by the application that has created them and internal filters should always be downloaded.
        /// Note that this method needs to be updated if additional internal filter types are introduced. 
        /// </remarks>
        private bool HasRegularFilters()
        {
            List<FilterInfo> filterList = GetFilters(false);
            if (filterList != null)
            {
                foreach (FilterInfo filter in filterList)
                {
                    string creator = filter.Creator;
                    // A filter is regular when its creator is empty, or is any name other than the
                    // future-event one in Calendar, or other than the pending-task one in Tasks.
                    // In other components only empty creators count, so in Calendar a filter
                    // created by "SyncOnlyPendingTasks" is regular.
                    if (String.IsNullOrEmpty(creator) ||
                        (_configBase.Component == PiCategory.Calendar && creator.CompareTo(FutureEventFilterName) != 0) ||
                        (_configBase.Component == PiCategory.Tasks && creator.CompareTo(PendingTaskFilterName) != 0)
                       )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if there is at least one filter whose creator SyncApi doesn't handle and requires specialized handling
        /// </summary>
        // (should be updated if additional specialized filters are added)
        private bool HasSpecializedFilters()
        {
            // True only when the component's own internal filter exists; other components never
            // report specialized filters.
            return (_configBase.Component == PiCategory.Calendar && GetFutureEventFilter() != null)
                    || (_configBase.Component == PiCategory.Tasks && GetPendingTaskFilter() != null);
        }

        private bool RemapSpecializedFilters()
        {
            // Calendar and Tasks are handled separately, and the first failed rebuild returns
            // false. Rebuilding recreates the filter from the currently filterable fields, so date
            // operands are reset to the current day.
            if (_configBase.Component == CalneVio.DataSync.PiSynchFacade.PiCategory.Calendar)
            {
                FilterInfo filter = GetFutureEventFilter();
                if (filter != null)
                {
                    if (RemoveFutureEventFilter() && CreateFutureEventFilter())
                    {
                        LogService.Logger.DebugFormat("Successfully recreated {0} filter", FutureEventFilterName);
                    }
                    else
                    {
                        LogService.Logger.DebugFormat("Failed to recreate {0} filter", FutureEventFilterName);
                        return false;
                    }
                }
            }
            if (_configBase.Component == CalneVio.DataSync.PiSynchFacade.PiCategory.Tasks)
            {
                FilterInfo filter = GetPendingTaskFilter();
                if (filter != null)
                {
                    if (RemovePendingTaskFilter() && CreatePendingTaskFilter())
                    {
                        LogService.Logger.DebugFormat("Successfully recreated {0} filter", PendingTaskFilterName);
                    }
                    else
                    {
                        LogService.Logger.DebugFormat("Failed to recreate {0} filter", PendingTaskFilterName);
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion Private Methods      

    }
}
