using System;
using System.Collections.Generic;

namespace iAnywhere.SyncApi
{
    /// <summary>
    ///  Translator list.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ComDefaultInterface(typeof(ITranslatorList))]
    public class TranslatorList : ITranslatorList, IDisposable
    {
        // All translators shown in the sync API.
        private List<Translator> theList;

        // Global engine integer storing our default translator's type.
        int DefaultTranslatorType;

        // Indicates our default is device translator or not device syncs.
        bool DefaultTranslatorIsDeviceTranslator;

        // Reference to underlying engine translators object.
        NorriRix.IRTranslators EngineTranslatorCollection;

        // Build our array of translators.
        internal TranslatorList(NorriRix.IRTranslators engineTranslators,
                                string regXCPCSyncPath,
                                int defaultTransType,
                              NorriRix.IRSyncEngine2 syncEngine)
            : base()
        {
            // Zero means no default translator, and every default check below is skipped in that
            // case.
            DefaultTranslatorType = defaultTransType;
            DefaultTranslatorIsDeviceTranslator = false;
            EngineTranslatorCollection = engineTranslators;
            int engCtr, listCount;
            NorriRix.IRTranslator engTranslator;
            listCount = 0;
            theList = new List<Translator>();
            // Count is read from the COM collection on every pass, so it reflects the engine's
            // collection at each step.
            for (engCtr = 0; engCtr < EngineTranslatorCollection.Count; engCtr++)
            {
                try
                {
                    // Any translator whose fetch or attribute read throws is left out, and the
                    // loop moves on to the next engine index.
                    engTranslator = ((NorriRix.IRTranslator)(EngineTranslatorCollection[engCtr]));
                    // Translators with attribute bit 4096 set are never added to the list, so
                    // every later lookup and filter skips them too.
                    if ((engTranslator.Attribute & 4096L) == 4096L) continue;
                }
                catch(Exception)
                { 
                    continue;
                }
                // listCount follows theList.Count, so listCount - 1 is always the translator just
                // added.
                theList.Add(new Translator(engTranslator, regXCPCSyncPath, syncEngine)); ;
                listCount++;

                // The flag is set when a translator matches the default type and has attribute bit
                // 8, the bit the filters treat as a device translator. Once set, it stays set for
                // the life of the list.
                if ((DefaultTranslatorType != 0) &&
                    (DefaultTranslatorType == theList[listCount - 1].GetTranType()) &&
                    ((theList[listCount - 1].GetTransAttribute() & 8L) == 8L))
                {
                    DefaultTranslatorIsDeviceTranslator = true;
                }
            }
        }


        // Return the translator in our list with the ID passed in.
        internal Translator GetTranslatorWithId(int nTransID)
        {
            // Returns null when no translator has the ID. If several share an ID, the first one
            // wins.
            Translator currTrans = null;

            if (theList != null)
            {
                for (int i = 0; i < theList.Count; i++)
                {
                    Translator trans = theList[i];
                    if (nTransID == trans.GetID())
                    {
                        currTrans = trans;
                        break;
                    }
                }
            }
            return currTrans;
        }

        // Get the default translator.
        public Translator GetDefaultTranslator()
        {
            Translator defaultTrans = null;
            // Returns null when no default type is set or no translator has that type. If several
            // have it, the first one wins.
            if (DefaultTranslatorType != 0)
            {
                for (int i = 0; i < theList.Count; i++)
                    if (DefaultTranslatorType == (theList[i]).GetTranType())
                    {
                        defaultTrans = theList[i];
                        break;
                    }
            }
            return defaultTrans;
        }

        // Create a list of translators filtered by the requested kind.
        private List<Translator> GetFilteredTranslatorList(eTransListContains theDefaultOrOtherTranslators)
        {
            List<Translator> newList = new List<Translator>(); // Filtered list
            if (newList == null) return null;
            for (int i = 0; i < theList.Count; i++)
            {
                Translator trans = theList[i];
                // With no default type, DefaultTranslator and AllDeviceTranslators match nothing
                // in the else branch below, so they give an empty list.
                if (DefaultTranslatorType != 0)
                {
                    // Both the filters and the device flag decide which translator is the default
                    // by type only.
                    if (DefaultTranslatorType == trans.GetTranType()) // Is this the default translator? 
                    {
                        //you should add to list in any of these cases
                        if (eTransListContains.DefaultTranslator == theDefaultOrOtherTranslators ||
                            eTransListContains.AllTranslators == theDefaultOrOtherTranslators)
                        {
                            newList.Add(trans);
                            // Stops at the first translator of the default type, so
                            // DefaultTranslator yields at most one entry.
                            if (eTransListContains.DefaultTranslator == theDefaultOrOtherTranslators)
                                break; //there will be no other default translators
                        }
                        else if(DefaultTranslatorIsDeviceTranslator && eTransListContains.AllDeviceTranslators == theDefaultOrOtherTranslators)
                        {
                            //default is a device this is OR clause so you want to add the other devices as well.
                            newList.Add(trans);
                        }
                    } //if not a default translator
                    else if (eTransListContains.OtherTranslators == theDefaultOrOtherTranslators || eTransListContains.AllTranslators == theDefaultOrOtherTranslators)
                    {
                        // When the default is a device translator, Other and All keep only
                        // non-default translators with attribute bit 4, so other device
                        // translators are left out. For example, with a device default plus one
                        // bit-4 and one bit-8 translator, AllTranslators returns the default and
                        // the bit-4 one.
                        if (DefaultTranslatorIsDeviceTranslator && ((trans.GetTransAttribute() & 4L) == 4L))
                        {
                            newList.Add(trans);
                        }
                        else if (!DefaultTranslatorIsDeviceTranslator)
                        {
                            // If default isn't a device translator, add everything.
                            // If it is, only PIM translators are added.
                            newList.Add(trans);
                        }
                    }
                    else if (eTransListContains.OtherPimTranslators == theDefaultOrOtherTranslators)
                    {
                        if (((trans.GetTransAttribute() & 4L) == 4L))
                        {
                            newList.Add(trans);
                        }
                    }
                    else if (eTransListContains.OtherDeviceTranslators == theDefaultOrOtherTranslators)
                    {
                        // Bit-8 translators are returned here only when the default is not a
                        // device translator, so this gives an empty list whenever it is.
                        if (((trans.GetTransAttribute() & 8L) == 8L))
                        {
                            //only add other device translators if the default isn't a device translator
                            if (!DefaultTranslatorIsDeviceTranslator)
                            {
                                newList.Add(trans);
                            }
                        }
                    }
                    else if (eTransListContains.AllDeviceTranslators == theDefaultOrOtherTranslators)
                    {
                        if (((trans.GetTransAttribute() & 8L) == 8L))
                        {
                            newList.Add(trans);
                        }
                    }
                }
                else
                {
                    if (eTransListContains.OtherDeviceTranslators == theDefaultOrOtherTranslators)
                    {
                        if (((trans.GetTransAttribute() & 8L) == 8L))
                        {
                            newList.Add(trans);
                        }
                    }
                    else if (eTransListContains.OtherPimTranslators == theDefaultOrOtherTranslators)
                    {
                        if (((trans.GetTransAttribute() & 4L) == 4L))
                        {
                            newList.Add(trans);
                        }
                    }
                    else if (eTransListContains.OtherTranslators == theDefaultOrOtherTranslators || eTransListContains.AllTranslators == theDefaultOrOtherTranslators)
                    {
                        // With no default type, Other and All give the same result: every
                        // translator in theList.
                        newList.Add(trans);
                    }
                }
            }
            return newList;
        }

        /// <summary>
        /// Get translator list. Each item is a translator object for a 
        /// plugged and non plugged device(s)
        /// </summary>
        /// <param name="theDefaultOrOtherTranslators">Type of translator returned</param>
        /// <returns>The translator list</returns>
        public object GetTranslatorList(eTransListContains theDefaultOrOtherTranslators)
        {
            //COM object has to return an object so we had to make it an object in C# as well.
            return GetFilteredTranslatorList(theDefaultOrOtherTranslators);
        }

        /// <summary>
        /// Get translator list with a validated set. 
        /// Each item is a translator object for a plugged and non plugged device(s)
        /// </summary>
        /// <param name="theDefaultOrOtherTranslators">Type of translator returned</param>
        /// <returns>The translator list</returns>
        public object GetValidatedTranslatorList(eTransListContains theDefaultOrOtherTranslators)
        {
            List<Translator> validatedList = new List<Translator>();
            List<TranslatorApp> validatedAppList = null;
            // The list is rebuilt from theList on each call, so engine changes made since
            // construction are not picked up.
            List<Translator> filteredList = GetFilteredTranslatorList(theDefaultOrOtherTranslators);
            int appCount = -1;

            // Start off with valid translator list
            Translator translator;
            foreach (Translator trans in filteredList)
            {
                validatedAppList = new List<TranslatorApp>();
                translator = trans;
                appCount = translator.GetAppCount();
                // Translators with no apps, or whose DLL is not initialized, end up with an empty
                // app list and are dropped.
                if (appCount > 0) // have to have visible apps
                {
                    int transID = translator.GetID();
                    if (SyncObject.Instance.IsTranslatorDllInitialized(transID))
                    {
                        // Validate apps
                        // Build collection of validated apps
                        List<TranslatorApp> validAppList = (List<TranslatorApp>)translator.GetApps();
                        // Copies the first appCount entries, which assumes GetApps returns at
                        // least GetAppCount items.
                        for (int i = 0; i < appCount; i++)
                        {
                            validatedAppList.Add(validAppList[i]);
                        }
                    }
                }

                if (validatedAppList.Count > 0)
                {
                    // Add to collection if there are valid apps
                    Translator validatedTrans = new Translator(trans, validatedAppList);
                    validatedList.Add(validatedTrans);
                }
            }

            // Require the Sync Engine to reset the list of translators with valid apps.
            try
            {
                // The reset runs after every call, even when nothing was validated. Any exception
                // it throws is swallowed, so the caller still gets the list.
                SyncObject.Instance.ResetTranslatorsInternal();
            }
            catch (Exception)
            {
                // Ignored.
            }
            
            return validatedList;
        }

        /// <summary>
        /// Get translator count.
        /// </summary>
        /// <param name="theDefaultOrOtherTranslators">Type of translator returned</param>
        /// <returns>Count</returns>
        public int GetTranslatorCount(eTransListContains theDefaultOrOtherTranslators)
        {
            // This also overwrites the list that GetNextTranslator walks, but listIndex is not
            // reset, so a first/next loop in progress continues over the new list.
            theFilteredList = (List<Translator>)GetTranslatorList(theDefaultOrOtherTranslators);
            return theFilteredList.Count;
        }


        private List<Translator> theFilteredList; // holds filtered subset of translators in the theList container member.

        private int listIndex;  // shared between first/next.
        private eTransListContains devicePimOrAll;  // used between first/next

        /// <summary>
        /// First device translator.
        /// </summary>
        /// <param name="theDefaultOrOtherTranslators">Type of translator returned</param>
        /// <returns>The first translator</returns>
        public Translator GetFirstTranslator(eTransListContains theDefaultOrOtherTranslators)
        {
            devicePimOrAll = theDefaultOrOtherTranslators;
            listIndex = 0;

            // Clearing is done before the new list is assigned, so any list handed out earlier
            // through theFilteredList is emptied.
            if (theFilteredList != null)
                theFilteredList.Clear();

            //this will keep a list of translators filtered by the "theDefaultOrOtherTranslators" remember this func is called multiple times.
            theFilteredList = (List<Translator>)GetTranslatorList(theDefaultOrOtherTranslators);

            // Returns null at once when the filtered list is empty.
            return GetNextTranslator();            
        }

        /// <summary>
        /// Next translator in list.
        /// </summary>
        /// <returns>Translator</returns>
        public Translator GetNextTranslator()
        {
            // Throws if called before GetFirstTranslator or GetTranslatorCount has set
            // theFilteredList. After the last item it keeps returning null.
            if (listIndex < theFilteredList.Count)
                return theFilteredList[listIndex++];
            return null;
        }

        // Public function to return specific translator by name
        // Assumes default list composition, not translator list created by
        // theFirst/theNext loops
        public Translator GetTranslatorByName(string TranslatorName)
        {
            List<Translator> trans = theList;
            if (trans != null)
            {
                foreach (Translator myTranslator in trans)
                {
                    // Checks the display name first, then the short name. Matching is exact and
                    // case-sensitive, and the first match in list order wins.
                    if (myTranslator.GetDisplayName() == TranslatorName ||
                        myTranslator.GetShortName() == TranslatorName)
                    {
                        return myTranslator;
                    }
                }
            }
            return null;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Setting the field to null makes a second Dispose call do nothing. Translator objects
            // in theList are not released here.
            if (EngineTranslatorCollection != null)
            {
                EngineObject.Release(EngineTranslatorCollection);
                EngineTranslatorCollection = null;
            }
        }
        #endregion
    }
}
