using System.Runtime.InteropServices;
using System.Collections.Generic;
using System;


namespace iAnywhere.SyncApi.SyncActions
{
    /// <summary>
    /// A list of synchronization issues.
    /// </summary>
    /// <remarks>
    /// <para><b>API Use</b></para>
    /// <para>After synchronization, you can display a list of conflicts and synchronization errors to the user.
    /// Before displaying them, initialize the conflict list using the GetFirstConflict() method. This method contains is a 
    /// static snapshot of the issues set at the time of the last synchronization. The list contains all conflicts and
    /// synchronization errors from every contract. To distinguish conflicts from different contracts, you can
    /// check the values in both mobility application members of each conflict. Each mobility application belongs to a
    /// different contract.</para>
    /// </remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IConflictList))]
    public class ConflictList : IConflictList
    {
        /// <summary>
        /// The internal list of conflicts.
        /// </summary>
        /// <remarks>
        /// The internal list stores posted conflicts from the Conflict subclass. The member function
        /// GetNextConflict() retrieves the next conflict from this list.
        /// </remarks>
        List<Conflict> theList;
        /// <summary>
        /// Cursor shared by GetFirstConflict and GetNextConflict. It only grows until
        /// GetFirstConflict resets it to zero, so one instance supports one walk through the list
        /// at a time.
        /// </summary>
        int Index;
        NorriRix.IRXCPCSync3ConflictsAndErrors engineConflictsAndErrors;

        /// <summary>
        /// Internal constructor used by APIobjects, post conflicts to the internal list.
        /// </summary>
        /// <remarks>
        /// The conflicts and mappings reside in the Data Transfer Layer (DTL).
        /// </remarks>
        /// <param name="engineConflictsAndErrors"></param>
        internal ConflictList(NorriRix.IRXCPCSync3ConflictsAndErrors engineConflictsAndErrors)
        {
            // Kept alongside the snapshot. The list is built once here and never re-read from this
            // reference in the shown code.
            this.engineConflictsAndErrors = engineConflictsAndErrors;

            NorriRix.IRContract3 aContract;

            // Get the initial conflicts from the engine.
            List<Conflict> iList = new List<Conflict>();

            // Get a reference to the default translator
            Translator defaultTranslator = SyncObject.Instance.GetTranslatorList().GetDefaultTranslator();
            // Read once outside the loop, because every contract's first app is looked up through
            // the default translator.
            string shortNameOfDefaultTranslator = defaultTranslator.GetShortName();

            string translatorName;
            // Contracts are visited by position in the current engine profile. Conflicts therefore
            // appear grouped by contract, in profile order.
            for (int j = 0; j < SyncObject.Instance._currentEngineProfile.Contracts.Count; j++)
            {
                aContract = (NorriRix.IRContract3)SyncObject.Instance._currentEngineProfile.Contracts[j];

                // Unselected contracts contribute nothing, even if the engine still holds conflict
                // information for them.
                if (aContract.IsSelected != 0)
                {
                    // Get a reference to the translator of this contract, from the DTL
                    Translator aTranslator = SyncObject.Instance.GetTranslator(aContract.Trans2Id);
                    translatorName = aTranslator.GetShortName();

                    // Get the list of contract conflicts
                    NorriRix.IRConflictInformation pConflicts = engineConflictsAndErrors.get_ConflictInformation(aContract.Id);

                        // A selected contract with no conflict information is skipped rather than
                        // treated as an error.
                        if (pConflicts != null)
                        {
                            // Count is read once, so the snapshot has exactly cnt entries for this
                            // contract.
                            int cnt = pConflicts.Count;
                            for (int i = 0; i < cnt; i++)
                            {
                                int app1Id = aContract.App1Id;
                                int app2Id = aContract.App2Id;

                                // App1 is always resolved through the default translator and App2
                                // through the contract's own translator. Swapping them would make
                                // both lookups miss.
                                TranslatorApp transAppOne = defaultTranslator.GetAppFromId(aContract.App1Id);
                                TranslatorApp transAppTwo = aTranslator.GetAppFromId(aContract.App2Id);

                                //Add sync application displayname to app1&2 sync appnames
                                string app1Name = String.Empty;
                                string app2Name = String.Empty;
                                // Both lookups must succeed for names to be built. Otherwise an
                                // error is logged and recorded, and both names stay empty.
                                if (transAppOne != null && transAppTwo != null)
                                {
                                    app1Name = shortNameOfDefaultTranslator + " " + transAppOne.GetDisplayname();
                                    app2Name = translatorName + " " + transAppTwo.GetDisplayname();
                                }
                                else
                                {
                                    string msg = "ConflictList constructor Error. Should never get here. Fix me now.";
                                    SyncObject.Instance.SyncLog.LogMessage((int)NorriRix.ResourceType.rtErrorAndWarning, msg);
                                    SyncAPI.Error.SetAPIErrorWithDescription((int)SyncAPIErrorConstants.SyncAPIError_EngineConfigurationCorrupt, msg);
                                }

                                // The conflict is added even when the names could not be resolved,
                                // so the count still matches the engine. Callers must tolerate
                                // empty application names.
                                Conflict newConflict = new Conflict(pConflicts, i, app1Id, app2Id, app1Name, app2Name);
                                iList.Add(newConflict);
                            }
                        }                    
                }
            }

            // Assigned only after every contract is processed. If an exception is thrown earlier,
            // no instance exists.
            theList = iList;
        }

        //Accessor function to return conflict member

        /// <summary>
        /// List of conflicts.
        /// </summary>
        /// <remarks>
        /// If a contract has more than 500 conflicts, use the GetFirstConflict() method instead.
        /// </remarks>
        public Object Conflicts
        {
            get
            {
                return theList;
            }
            set
            {
                // The setter casts directly, so anything other than a List of Conflict throws
                // InvalidCastException. A null value is accepted and later breaks GetNextConflict
                // and AddConflict.
                theList = (List<Conflict>)value;
            }
        }

        /// <summary>
        /// Resets the list of conflicts and sets the reset the internal index to the start of the list. 
        /// </summary>
        /// <returns>
        /// The conflict reference to the first conflict in the list. If there are no conflicts, this call returns NULL. 
        /// </returns>
        /// <remarks>
        /// <para><b>API Use</b></para>
        /// <para>Use this method to iterate through the conflicts and synchronization errors that occurred during 
        /// synchronization.</para>
        /// </remarks>
        public Conflict GetFirstConflict()
        {
            Index = 0;
            return GetNextConflict();
        }

        /// <summary>
        /// Returns the next conflict in the list.
        /// </summary>
        /// <returns>
        /// The next conflict in the list. If there are no conflicts, this call returns NULL.
        /// </returns>
        /// <remarks>
        /// <para><b>API Use</b></para>
        /// <para>Use this method to iterate through the conflicts and synchronization errors that occurred during 
        /// synchronization. This call does not reset the index to the start of the list. </para>
        /// </remarks>
        public Conflict GetNextConflict()
        {
            // Returns null once the end is reached and keeps returning null until GetFirstConflict
            // resets the cursor.
            if (Index < theList.Count)
            {
                return theList[Index++];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds conflict to the list. 
        /// </summary>
        /// <param name="aNewConflict">
        /// A conflict or synchronization error reference.
        /// </param>
        /// <returns>
        /// The number of conflicts in the list.
        /// </returns>
        /// <remarks>
        /// <para><b>API Use</b></para>
        /// <para>Highly advanced.</para>
        /// </remarks>
        public int AddConflict(Conflict aNewConflict)
        {
            // Appends at the end. An ongoing walk will still reach the new item if the cursor has
            // not passed the end.
            theList.Add(aNewConflict);
            return theList.Count;
        }

        /// <summary>
        /// Unintended use.
        /// </summary>
        public void Clear()
        {
            // Index is not reset. A later walk continues from the old position until
            // GetFirstConflict is called.
            theList.Clear();
        }
    }
}
