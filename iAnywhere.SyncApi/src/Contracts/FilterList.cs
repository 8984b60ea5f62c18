using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NorriRix;
using iAnywhere.SyncApi.Contracts;

namespace iAnywhere.SyncApi.Contracts
{
    /// <summary>
    /// This class provides a set of methods to query, add, delete, and modify filters belonging to a 
    /// custom application (contract).  A filter list is created and loaded by default based off of the
    /// custom app passed into the Contract constructor.  After the initialization of a Contract, filters can be modified
    /// by calling functions attached to this class.
    /// </summary>
    public class FilterList : IFilterList, IEnumerable, IDisposable
    {
        /// <summary>
        /// FilterEnumerator - Used to implement the IEnumerator interface methods
        /// </summary>
        private class FilterEnumerator : IEnumerator
        {
            private FilterList f;
            private int position = -1;

            public FilterEnumerator(FilterList f)
            {
                this.f = f;
            }

            public bool MoveNext()
            {
                // The count is read on every step, so adding or removing filters while enumerating
                // changes what is visited instead of throwing.
                if (position < f._alFilters.Count - 1)
                {
                    position++;
                    return true;
                }
                return false;
            }

            public void Reset()
            {
                position = -1;
            }

            public object Current
            {
                get
                {
                    // Reading Current before MoveNext, or after it returns false, indexes out of
                    // range and throws.
                    return f._alFilters[position];
                }
            }
        }

        #region Private/Protected Member Variables

        private ArrayList _alFilters;
        private IRFilters2 _engineFilters;
        private IRSyncEngine2 _syncEngine;
        private Contract _contract;

        #endregion

        #region Public Accessors

        /// <summary>
        /// returns the total number of filters contained in this filter list
        /// </summary>
        public int Count
        {
            get
            {
                return _alFilters.Count;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Clears all filters
        /// </summary>
        public bool ClearFilters()
        {
            // _engineFilters is null until LoadFilterList succeeds, and again after Dispose.
            if (_engineFilters == null)
            {
                return false;
            }
            else
            {
                // The engine set is emptied before the local list, so a throw from RemoveAll
                // leaves the local list untouched.
                _engineFilters.RemoveAll();
                _alFilters.RemoveRange(0, _alFilters.Count);
            }
            return true;
        }
        public System.Collections.IEnumerator GetEnumerator()
        {
            return new FilterEnumerator(this);
        }

        /// <summary>
        /// Adds a filter to the filter list
        /// </summary>
        /// <param name="newFilter">The filter to be added to the list</param>
        /// <returns>the index at which the filter was added</returns>
        public int AddFilter(Filter newFilter)
        {
            // This only changes the local list. The engine is not updated until Save.
            return _alFilters.Add(newFilter);
        }

        /// <summary>
        /// Returns the filter at the specified index
        /// </summary>
        /// <param name="filterIndex">whose filter is being requested</param>
        /// <returns>The filter at the index inputted, null if not valid index</returns>
        public Filter GetFilterAtIndex(int filterIndex)
        {
            // The valid range is 0 to Count-1. An out-of-range index sets API error 16024 and
            // returns null.
            if ((filterIndex > -1) && (filterIndex < _alFilters.Count))
            {
                return (Filter)_alFilters[filterIndex];
            }
            else
            {
                SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_GetFilterByIdInvalidIndex, "Filter index is not valid");
                return null;
            }
        }

        /// <summary>
        /// Modifies the filter at the specified index
        /// </summary>
        /// <param name="filterIndex">of the filter to be modified</param>
        /// <param name="modifiedFilter">to take the place of the filter at filterIndex</param>
        public bool ModifyFilter(int filterIndex, Filter modifiedFilter)
        {
            if ((filterIndex > -1) && (filterIndex < _alFilters.Count))
            {
                _alFilters[filterIndex] = modifiedFilter;
                return true;
            }
            else
            {
                return false;
            }            
        }

        /// <summary>
        /// Deletes the filter at the specified index
        /// </summary>
        /// <param name="filterIndex">whose filter is being deleted</param>
        /// <returns>false if the index was invalid</returns>
        public bool DeleteFilter(int filterIndex)
        {
            if ((filterIndex > -1) && (filterIndex < _alFilters.Count))
            {
                _alFilters.RemoveAt(filterIndex);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts a filter at the ordered position specified by the filterIndex
        /// </summary>
        /// <param name="filterIndex">of the filter that is to be taken by the newFilter</param>
        /// <param name="newFilter">to insert</param>
        public bool InsertFilter(int filterIndex, Filter newFilter)
        {
            // Count itself is allowed, which appends the filter at the end.
            if ((filterIndex > -1) && (filterIndex <= _alFilters.Count))
            {
                _alFilters.Insert(filterIndex, newFilter);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the filters in this filter list and adds them to the sync engine and then
        /// saves the contract 
        /// </summary>
        /// <returns>false if saving the contract failed</returns>
        public bool Save()
        {
            // The results of the individual Add calls are not checked. Only the contract's Save
            // result decides the return value.
            Boolean returnVal = true;

            //This resets the filterSet to having no filters
            _engineFilters.RemoveAll();

            foreach (Filter currentFilter in _alFilters)
            {
                switch (currentFilter.Type)
                {
                    case Filter.eFilterType.Instance:
                        AddInstanceFilter(currentFilter.FieldId,
                            currentFilter.FutureInstanceCount, currentFilter.PastInstanceCount);
                        break;
                    case Filter.eFilterType.Text:
                        AddTextFilter(currentFilter.FieldId,
                            currentFilter.Text, currentFilter.ComparisonOperator, currentFilter.AndOrOperator);
                        break;
                    case Filter.eFilterType.Boolean:
                        AddBooleanFilter(currentFilter.FieldId,
                            currentFilter.BoolData, currentFilter.AndOrOperator);
                        break;
                    case Filter.eFilterType.Numeric:
                        AddNumericFilter(currentFilter.FieldId,
                            currentFilter.NumericData, currentFilter.ComparisonOperator, currentFilter.AndOrOperator);
                        break;
                    case Filter.eFilterType.Custom:
                        AddCustomFilter(currentFilter);
                        break;
                    case Filter.eFilterType.FileSize:
                        _engineFilters.AddFileSize(currentFilter.FileSize);
                        break;
                    case Filter.eFilterType.FileType:
                        _engineFilters.AddFileType(currentFilter.FileType);
                        break;

                    case Filter.eFilterType.Invalid:
                    case Filter.eFilterType.Mail:
                    default:
                        break;
                }
            }

            returnVal = _contract.Save();

            return returnVal;
        }

        /// <summary>
        /// Changes the filter field IDs from the default app to the other app and vice versa
        /// </summary>
        /// <param name="bUseDefaultApp">to convert to</param>
        /// <returns></returns>
        public Boolean RemapFilters(bool bUseDefaultApp)
        {        
            Filter fltr;
            // 5 and false are passed to FieldMapping as they stand.
            FieldMapping fieldMapping = new FieldMapping(_syncEngine, _contract, 5, false);
            if (fieldMapping.OtherFieldsList == null)
            {
                return false;                    
            }

            // The flag is set before the fields are fetched, on the assumption that FilterOnAppId
            // reflects it. It stays set even if remapping fails part way.
            _contract.ApplyFiltersToDefaultSyncApp = bUseDefaultApp;            
            

            int linkCount;

            IRFields fields = _syncEngine.get_AppFields(_contract.FilterOnAppId, _contract.ContractId);

            for (int i = 0; i < _alFilters.Count; i++)
            {
                fltr = (Filter)_alFilters[i];
              
                // get_Field throws when the id does not exist in the current app. Only those
                // filters are remapped, and filters that resolve are left alone.
                try
                {
                    fields.get_Field(fltr.FieldId);
                }
                catch
                {
                    if (bUseDefaultApp)
                    {
                        linkCount = fieldMapping.GetOtherFieldLinkCount(fltr.FieldId);
                        if (linkCount > 0)
                        {
                            FieldList linkedFields = fieldMapping.GetOtherLinkedFieldsList(fltr.FieldId);
                            Field aField = linkedFields.GetFirstField();
                            // The first linked field is chosen when several are linked.
                            fltr.FieldId = aField.Id;
                            ModifyFilter(i, fltr);
                        }
                        else
                        {
                            // Returns on the first filter that has no link. Filters already
                            // remapped earlier in the loop stay changed.
                            return false;
                        }
                    }
                    else
                    {
                        linkCount = fieldMapping.GetDefaultFieldLinkCount(fltr.FieldId);
                        if (linkCount > 0)
                        {
                            FieldList linkedFields = fieldMapping.GetDefaultLinkedFieldsList(fltr.FieldId);
                            Field aField = linkedFields.GetFirstField();
                            fltr.FieldId = aField.Id;
                            ModifyFilter(i, fltr);
                        }
                        else
                        {
                            return false;
                        }

                    }
                }
            }
          
            return true;
        }

        /// <summary>
        /// Returns a list of the names of custom filters belonging to this sync app
        /// </summary>
        /// <returns>string list of the custom filter names</returns>
        public List<string> ListCustomFilters()
        {
            if (_engineFilters == null)
            {
                return null;
            }

            string filters = _engineFilters.ListCustomFilters("|");
            if ((filters == null) || (filters.Length == 0))
            {
                return null;
            }
            // The engine's "|" separated list is split back into names. An empty result gives
            // null, not an empty list.
            return new List<string>(filters.Split('|'));
        }
        #endregion

        #region Non-Public/Internal Methods
        internal FilterList(IRSyncEngine2 syncEngine, Contract contract)
        {
            _contract = contract;
            _syncEngine = syncEngine;
        }

        ~FilterList()
        {
            // The finalizer releases the COM reference too. Dispose does nothing when the
            // reference is already null, so calling it twice is harmless.
            Dispose();
        }

        public void Dispose()
        {
            if (_engineFilters != null)
            {
                EngineObject.Release(_engineFilters);
                _engineFilters = null;
            }
        }

        /// <summary>
        /// Gets the fieldName given a field Id using the sync engine 
        /// </summary>
        /// <param name="pFilter"></param>
        private string GetFieldName(IRFilter pFilter)
        {
            IRField theField;

            try
            {
                IRFields fields = _syncEngine.get_AppFields(_contract.FilterOnAppId, _contract.ContractId);
                theField = fields.get_Field(pFilter.FieldId);
            }
            catch
            {
                // A field that cannot be looked up is named "Error" instead of failing the load.
                return "Error";
            }

            return theField.Name;
        }

        /// <summary>
        /// Loads a list of filters.  This method is called by the constructor (contract.cs) to load the initial filter list based
        /// off of the custom app.  This method clears the old filter list and re-initializes a new filter list.  This method
        /// can be called to discard all changes made in the filterList to restore the filter list back to its state in the msync
        /// sysfilters table.
        /// </summary>
        public bool LoadFilterList()
        {
            // The local list is replaced before the engine fetch, so a failed load leaves an empty
            // list behind.
            _alFilters = new ArrayList();

            try
            {
                // The earlier engine reference is replaced without being released here.
                _engineFilters = _syncEngine.get_AppFilters2(this._contract.FilterOnAppId, this._contract.ContractId);
            }
            catch (Exception ex)
            {
                SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
                return false;
            }

            for (int i = 0; i < _engineFilters.Count; i++)
            {
                IRFilter iRFilter = (IRFilter)_engineFilters[i];

                Filter filter = new Filter((IRFilter)_engineFilters[i], _contract.ContractId, GetFieldName(iRFilter));
                _alFilters.Add(filter);
            }

            return true;
        }

        /// <summary>
        /// Adds a text filter to the filter list.  Text filters filter on fields of strings.
        /// </summary>
        /// <param name="fieldId">  The field to be applied to the filter</param>
        /// <param name="text">The string to be matched by the filter</param>
        /// <param name="comparisonOperator">Comparison operator of eEQ, eNE, eCT, eNC</param>
        /// <param name="andOrOperator">And/Or operator of eAnd, eOR, eNONE(indicates the first filter)</param>
        /// <returns>false if the filter could not be added</returns>
        private bool AddTextFilter(string fieldId, string text,
            Filter.eComparisonOperator comparisonOperator, Filter.eAndOrOperators andOrOperator)
        {           
            try
            {
                 // Enum values are narrowed to short for the engine call. -1 for eNONE or eNA
                 // passes through unchanged.
                 short compOperator = (short)comparisonOperator;
                 short andOOperator = (short)andOrOperator;

                IRFilter filter = _engineFilters.AddTextEx(fieldId ,text , compOperator, andOOperator);
            
                if (filter == null)
                {
                    return false;
                }
            }
            catch(Exception ex)
            {
                SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds an Instance filter to the filter list.  Instance filter allows you to 
        /// apply a filter onto the event instance field.  You can either specify the number of 
        /// instances, all past instances or all future instances.
        /// </summary>
        /// <param name="fieldId">  The field to be applied to the filter</param>
        /// <param name="futureInstanceCount">  # of instances to use -1 for all</param>
        /// <param name="pastInstanceCount">  # of instances to use -1 for all</param>
        private bool AddInstanceFilter(string fieldId, int futureInstanceCount, int pastInstanceCount)
        {
            try
            {
                // The engine takes the past count before the future count, which is the reverse of
                // this method's parameter order.
                IRFilter hFilter = _engineFilters.AddInstanceCounts(fieldId, pastInstanceCount, futureInstanceCount);

                if (hFilter == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a boolean filter to the filter list.  Boolean filters filter against fields using a boolean value.
        /// </summary>        
        /// <param name="fieldId">  The field to be applied to the filter</param>
        /// <param name="boolData">  Boolean true/false</param>
        /// <param name="andOrOperator">  And/Or operator of eAND, eOR, eNONE</param>
        private bool AddBooleanFilter(string fieldId, int boolData, Filter.eAndOrOperators andOrOperator)
        {
            try
            {
                short aOOperator = (short)andOrOperator;

                IRFilter hFilter = _engineFilters.AddBooleanEx(fieldId, boolData, aOOperator);

                if (hFilter == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds a numeric filter to the filter list.  Numeric filters filter against fields using a number
        /// </summary>        
        /// <param name="fieldId">  The field to be applied to the filter</param>
        /// <param name="numericData">  Number of something</param>
        /// <param name="comparisonOperator"> Comparison operator of eLT, eGT, eLE, eGE, eEQ, eNE</param>
        /// <param name="andOrOperator">  And/Or operator of eAND, eOR, eNONE</param>
        private bool AddNumericFilter(string fieldId, double numericData, 
            Filter.eComparisonOperator comparisonOperator, Filter.eAndOrOperators andOrOperator)
        {
            try
            {
                // The numeric call takes the comparison operator as an int, unlike the text call,
                // which takes a short.
                int compOperator = (int)comparisonOperator;
                short aOOperator = (short)andOrOperator;

                IRFilter hFilter = _engineFilters.AddNumericEx(fieldId, numericData, compOperator, aOOperator);

                if (hFilter == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets a filter to be used during the remoteAdapter
        /// </summary>        
        /// <param name="theFilter">Custom filter to be applied</param>
        private bool AddCustomFilter(Filter theFilter)
        {
            try
            {
                short aOOperator = (short)theFilter.AndOrOperator;
                int comparisonOperator = (int)theFilter.ComparisonOperator;

                // add the filter to the list of filters
                IRFilter hFilter = _engineFilters.AddCustom(theFilter.FieldId, theFilter.CustomFilterName,
                    theFilter.Text, theFilter.FieldType, theFilter.FieldFlags, 
                    aOOperator, comparisonOperator);

                if (hFilter == null)
                {
                    return false;
                }

                // add all the custom filter properties
                if (theFilter.CustomFilterProperties != null)
                {
                    foreach (KeyValuePair<string,string> customFilterProperty in theFilter.CustomFilterProperties)
                    {
                        // Properties are set after the filter is created, because they are applied
                        // to the filter the engine returned.
                        hFilter.SetCustomFilterPropertyValue(customFilterProperty.Key, customFilterProperty.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
                return false;
            }

            return true;
        }


        #endregion
    }
}
