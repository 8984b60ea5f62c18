using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NorriRix;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// The PreferencesManager manages preference information. Preferences in this context is
    /// a term used to describe information manged by the SyncAPI and SAOS subsystems. 
    /// Preferences include user (profile), contract, and device preferences used by the 
    /// MobiLink client. The MobiLink client coordinates user, contract, and device 
    /// information in a collection of XML nodes. These XML nodes are grouped 
    /// together in a scope as follows:
    ///    * Enterprise (Admin only)
    ///    * General
    ///    * Profile specific
    ///    * Contract specific
    ///</summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IPreferencesManager))]
    public class PreferencesManager : IPreferencesManager
    {
        /// <summary>
        /// Registers a validation callback with the engine for the General scope only, so values
        /// written in other scopes are not routed through it. The engine is reached through
        /// SyncObject.Instance, so that singleton and its sync engine must exist before this
        /// constructor runs.
        /// </summary>
        internal PreferencesManager()
        {
            // The callback is a local and is not stored in the public validationCallback field,
            // which stays null unless a caller assigns it.
            PreferencesValidationCallback pref = new PreferencesValidationCallback();
            // A constructor call never yields null, so this test always passes and registration
            // always happens.
            if (pref != null)
            {
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).SetValidationInterface(tagPrefScope.PrefScope_General,
                    (PreferencesValidation)pref);
            }
        }
        /// <summary>
        /// Provide the path to a preferences element.
        /// </summary>
        public const string PREFMAN_XPATH_PREFERENCES = "/Preferences";

        /// <summary>
        /// Provide the path to a "Contract" element.
        /// </summary>
        public const string PREFMAN_XPATH_CONTRACT = "/Contract";

        /// <summary>
        /// Indicate when no profile specified.
        /// </summary>
        public const int PREFMAN_PROFILE_ID_ZERO = 0;

        /// <summary>
        /// The preferences validation callback.
        /// </summary>
        public PreferencesValidationCallback validationCallback;

        /// <summary>
        /// Generate an XPath tag for a profileId element.
        /// </summary>
        /// <param name="profileId">The profile id</param>
        /// <returns>A new preference tag</returns>
        public static string FormatProfilePreferencesTag(int profileId)
        {
            // Profile ids of zero or below map to the bare preferences tag. For example, 7 gives
            // "/Preferences7", while 0 or -3 give "/Preferences".
            string preferenceTag = "";

            // The id is appended with no separator, so profile 12 becomes "/Preferences12" and not
            // "/Preferences/12".
            if (profileId > PREFMAN_PROFILE_ID_ZERO)
                preferenceTag = PreferencesManager.PREFMAN_XPATH_PREFERENCES + profileId.ToString();
            else
                preferenceTag = PreferencesManager.PREFMAN_XPATH_PREFERENCES;

            return preferenceTag;
        }

        /// <summary>
        /// Generate an XPath for preference tables for a profileId. Appends a forward
        /// slash to the returned value.
        /// </summary>
        /// <param name="profileId">The profile id</param>
        /// <returns>A new preference tag</returns>
        public static string FormatProfilePreferencesXpath(int profileId)
        {
            // Same rule as FormatProfilePreferencesTag, plus a trailing slash so an element name
            // can be appended directly. For example, 5 gives "/Preferences5/" and 0 gives
            // "/Preferences/".
            string prefTag = "";

            if (profileId > PREFMAN_PROFILE_ID_ZERO)
                prefTag = PreferencesManager.PREFMAN_XPATH_PREFERENCES + profileId.ToString();
            else
                prefTag = PreferencesManager.PREFMAN_XPATH_PREFERENCES;

            // Callers append a bare element name after this, which is why the element helpers
            // strip a leading slash before joining.
            prefTag += '/';

            return prefTag;
        }

        /// <summary>
        /// Generate an XPath for a contract table. This is a contract id element. This function
        /// will append a forward slash.
        /// </summary>
        /// <param name="contractId"></param>
        /// <returns></returns>
        public static string FormatContractPreferencesXpath(int contractId)
        {
            // Contract ids of zero or below give "/Contract/". For example, 4 gives "/Contract4/".
            // This method uses the literal 0 and not PREFMAN_PROFILE_ID_ZERO, but the threshold is
            // the same.
            string contractTag = "";

            if (contractId > 0)
                contractTag = PreferencesManager.PREFMAN_XPATH_CONTRACT + contractId.ToString();
            else
                contractTag = PreferencesManager.PREFMAN_XPATH_CONTRACT;

            // The trailing slash lets element names be appended directly, as with the profile
            // XPath.
            contractTag += '/';

            return contractTag;
        }

        /// <summary>
        /// Generate an XPath for Preferences+UserID+Contracts+ContractId+.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <param name="contractId">The contract id.</param>
        /// <returns>The formatted XPath tag string.</returns>
        /// <seealso cref="FormatProfilePreferencesXpath"/>
        /// <seealso cref="FormatContractPreferencesXpath"/>
        public static string FormatProfileContractPreferencesXpath(int profileId, int contractId)
        {
            // Both ids must be positive to get a contract path. For example, profile 3 and
            // contract 8 give "/Preferences3/Contract8/".
            string prefTag = "";

            // If either id is zero or negative, the contract part is dropped entirely. Profile 3
            // with contract 0 gives "/Preferences3/", and profile 0 with contract 8 gives
            // "/Preferences/", so a contract value can silently land at profile level.
            if (profileId > PREFMAN_PROFILE_ID_ZERO && contractId > 0)
                prefTag = FormatProfilePreferencesTag(profileId) + FormatContractPreferencesXpath(contractId);
            else
                prefTag = FormatProfilePreferencesXpath(profileId); //really just format the profile preferences uri

            return prefTag;
        }

        /// <summary>
        /// Get a Boolean value.
        /// </summary>
        /// <param name="scope">The scope in which to read the element.</param>
        /// <param name="xPath">The xPath that references the element to be read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the boolean was successfully read. False otherwise.</returns>
        public bool GetBool(PreferenceScope scope, string xPath, ref bool returnValue)
        {
            // The current value is passed in as the default, so on failure the caller's value is
            // left unchanged.
            object objRetVal = returnValue;

            if (GetValue(scope, xPath, ref objRetVal) == true)
            {
                // This cast throws InvalidCastException if the engine returns a value that is not
                // a boxed bool, for example a string. That exception is not caught here.
                returnValue = (bool)objRetVal;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Set a Boolean value.
        /// </summary>
        /// <param name="scope">The scope in which to set the element.</param>
        /// <param name="xPath">The xPath that references the element to be set.</param>
        /// <param name="setValue">The value for the element.</param>
        /// <returns>True if the boolean was successfully set. False otherwise.</returns>
        public bool SetBool(PreferenceScope scope, string xPath, bool setValue)
        {
            if (SetValue(scope, xPath, setValue))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Get an Integer value.
        /// </summary>
        /// <param name="scope">The scope in which to read the element.</param>
        /// <param name="xPath">The xPath that references the element to be read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the integer was successfully read. False otherwise.</returns>
        public bool GetInteger(PreferenceScope scope, string xPath, ref int returnValue)
        {
            // The current value is passed in as the default, so on failure the caller's value is
            // left unchanged.
            object objRetVal = returnValue;

            if (GetValue(scope, xPath, ref objRetVal) == true)
            {
                // Unboxing requires an exact int. A boxed long, short or string throws
                // InvalidCastException here, and it is not caught.
                returnValue = (int)objRetVal;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Set an Integer value.
        /// </summary>
        /// <param name="scope">The scope in which to set the element.</param>
        /// <param name="xPath">The xPath that references the element to be set.</param>
        /// <param name="setValue">The value for the element.</param>
        /// <returns>True if the integer was successfully set. False otherwise.</returns>
        public bool SetInteger(PreferenceScope scope, string xPath, int setValue)
        {
            if (SetValue(scope, xPath, setValue))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Get a String value.
        /// </summary>
        /// <param name="scope">The scope in which to read the element.</param>
        /// <param name="xPath">The xPath that references the element to be read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the string was successfully read. False otherwise.</returns>
        public bool GetText(PreferenceScope scope, string xPath, ref string returnValue)
        {
            // The caller's current string, which may be null, is handed to the engine as the
            // in/out value.
            object objRetVal = returnValue;

            if (GetValue(scope, xPath, ref objRetVal) == true)
            {
                // A non-string result throws InvalidCastException. A null result sets returnValue
                // to null while still returning true.
                returnValue = (string)objRetVal;
                return true;
            }
            else
            {
                return false;
            }
        }
       
        /// <summary>
        /// Gets an encrypted text value.
        /// </summary>
        /// <param name="scope">The scope in which to read the element.</param>
        /// <param name="xPath">The xPath that references the element to be read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the string was successfully read. False otherwise.</returns>
        public bool GetEncryptedText(PreferenceScope scope, string xPath, ref string returnValue)
        {
            return GetEncryptedValue(scope, xPath, ref returnValue);
        }

        /// <summary>
        /// Set a String value.
        /// </summary>
        /// <param name="scope">The scope in which to set the element.</param>
        /// <param name="xPath">The xPath that references the element to be set.</param>
        /// <param name="setValue">The value for the element.</param>
        /// <returns>True if the string was successfully set. False otherwise.</returns>
        public bool SetText(PreferenceScope scope, string xPath, string setValue)
        {
            if (SetValue(scope, xPath, setValue))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets an encrypted text value.
        /// </summary>
        /// <param name="scope">The scope in which to set the element.</param>
        /// <param name="xPath">The xPath that references the element to be set.</param>
        /// <param name="setValue">The value for the element.</param>
        /// <returns>True if the string was successfully set. False otherwise.</returns>
        public bool SetEncryptedText(PreferenceScope scope, string xPath, string setValue)
        {
            return SetEncryptedValue(scope, xPath, setValue);
        }
    
        /// <summary>
        /// Get any preferences value.
        /// </summary>
        /// <param name="Scope">The scope in which to read the element.</param>
        /// <param name="XPath">The xPath that references the element to be read.</param>
        /// <param name="ReturnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetValue(PreferenceScope Scope, string XPath, ref object ReturnValue)
        {
            // Every engine exception is reduced to a false return. This overload is the only
            // getter that also logs the failure and records API error 14005.
            try
            {
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).
                   GetElementValue(Scope, XPath, ref ReturnValue);
            }
            catch (Exception)
            {
                // The same fixed message is logged and recorded for every failure, so the original
                // exception detail is lost.
                string Msg = "PreferencesManager.GetValue Error. Should never get here. Fix me now.";
                SyncObject.Instance.SyncLog.LogMessage(LogDestination.LogDest_PropSheets, Msg);
                iAnywhere.SyncApi.SyncAPI.Error.SetAPIErrorWithDescription(14005, Msg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set any preferences value.
        /// </summary>
        /// <param name="Scope">The scope in which to set the element.</param>
        /// <param name="XPath">The xPath that references the element to be read.</param>
        /// <param name="SetValue">The value of the element.</param>
        /// <returns>True if the string was successfully set. False otherwise.</returns>
        public bool SetValue(PreferenceScope Scope, string XPath, object SetValue)
        {
            // Any engine exception becomes false with nothing logged, unlike the scope-based
            // GetValue.
            try
            {
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).
                    SetElementValue(Scope, XPath, SetValue);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Gets the encrypted value.
        /// </summary>
        private bool GetEncryptedValue(PreferenceScope Scope, string XPath, ref string ReturnValue)
        {
            try
            {
                // The current value goes in as the default. It is written back only if the engine
                // call returns without throwing.
                object objRetVal = ReturnValue;
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).
                    GetEncryptedElementValue(Scope, XPath, ref objRetVal);
                // This cast is inside the try block, so a non-string result returns false instead
                // of throwing. ReturnValue is left as it was.
                ReturnValue = (string)objRetVal;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the encrypted value.
        /// </summary>
        private bool SetEncryptedValue(PreferenceScope Scope, string XPath, string SetValue)
        {
            // This calls the plain SetElementValue, not an encrypted setter, even though the
            // matching getter uses GetEncryptedElementValue.
            try
            {
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).
                    SetElementValue(Scope, XPath, SetValue);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get a Boolean translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="xPath">The xPath that references the element to be read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetBool(string translator, string xPath, ref bool returnValue)
        {
            // The current value is passed in as the default, so on failure the caller's value is
            // left unchanged.
            object objRetVal = returnValue;

            if (GetValue(translator, xPath, ref objRetVal) == true)
            {
                // This unboxing is outside any try block, so a non-bool result throws to the
                // caller.
                returnValue = (bool)objRetVal;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Set a Boolean translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="xPath">The xPath that references the element to be set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetBool(string translator, string xPath, bool setValue, bool OnlyPerformValidation)
        {
            if (SetValue(translator, xPath, setValue, OnlyPerformValidation))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Get an Integer translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="xPath">The xPath that references the element to be read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetInteger(string translator, string xPath, ref int returnValue)
        {
            // The current value is passed in as the default, so on failure the caller's value is
            // left unchanged.
            object objRetVal = returnValue;

            if (GetValue(translator, xPath, ref objRetVal) == true)
            {
                // Unboxing needs an exact int, and a mismatch throws to the caller.
                returnValue = (int)objRetVal;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Set an Integer translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="xPath">The xPath that references the element to be set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetInteger(string translator, string xPath, int setValue, bool OnlyPerformValidation)
        {
            if (SetValue(translator, xPath, setValue, OnlyPerformValidation))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Get a Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="xPath">The xPath that references the element to be read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetText(string translator, string xPath, ref string returnValue)
        {
            // The caller's current string is handed to the engine as the in/out value.
            object objRetVal = returnValue;

            if (GetValue(translator, xPath, ref objRetVal) == true)
            {
                // A null engine result gives a null string with a true return.
                returnValue = (string)objRetVal;
                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Set a Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="xPath">The xPath that references the element to be set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetText(string translator, string XPath, string setValue, bool OnlyPerformValidation)
        {
            if (SetValue(translator, XPath, setValue, OnlyPerformValidation))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets an encrypted text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="xPath">The xPath that references the element to be read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetEncryptedText(string translator, string xPath, ref string returnValue)
        {
            return GetEncryptedValue(translator, xPath, ref returnValue);
        }

        /// <summary>
        /// Sets an encrypted text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="XPath">The xPath that references the element to be set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <returns>True if the value was set correctly.</returns>
        public bool SetEncryptedText(string translator, string XPath, string setValue)
        {
            return SetEncryptedValue(translator, XPath, setValue);
        }

        /// <summary>
        /// Get any type of translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="XPath">The xPath that references the element to be read.</param>
        /// <param name="ReturnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetValue(string translator, string XPath, ref object ReturnValue)
        {
            // Translator reads go through GetTransElementValue. On failure, false is returned
            // without logging or setting an API error.
            try
            {
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).
                    GetTransElementValue(translator, XPath, ref ReturnValue);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set any type of translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="XPath">The xPath that references the element to be set.</param>
        /// <param name="SetValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetValue(string translator, string XPath, object SetValue, bool OnlyPerformValidation)
        {
            // A true return only means the engine did not throw. In validation-only mode nothing
            // is stored, and the doc remarks require the caller to read the value back to see what
            // was accepted.
            try
            {
                // The engine takes the flag as an int, 1 or 0, not a bool.
                int onlyPerformValidation = OnlyPerformValidation ? 1 : 0;
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).
                    SetTransElementValue(translator, XPath, SetValue, onlyPerformValidation);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a translator encrypted value.
        /// </summary>
        private bool GetEncryptedValue(string translator, string XPath, ref string ReturnValue)
        {
            try
            {
                // The current value goes in as the default. It is written back only if the engine
                // call returns without throwing.
                object objRetVal = ReturnValue;
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).
                    GetEncryptedTransElementValue(translator, XPath, ref objRetVal);
                // This cast is inside the try block, so a non-string result returns false instead
                // of throwing.
                ReturnValue = (string)objRetVal;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets a translator encrypted value.
        /// </summary>
        private bool SetEncryptedValue(string translator, string XPath, string SetValue)
        {
            // Encrypted translator writes take no validation flag, unlike the plain SetValue
            // overload.
            try
            {
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).
                    SetEncryptedTransElementValue(translator, XPath, SetValue);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get a general Boolean translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetGeneralBool(string translator, string element, ref bool returnValue)
        {
            // CleanElementTag strips one leading slash, so the join below never produces "//". A
            // null element throws NullReferenceException here.
            CleanElementTag(ref element);
            // The general scope uses profile id zero, giving "/Preferences/" plus the element. For
            // example, "Port" becomes "/Preferences/Port".
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(PreferencesManager.PREFMAN_PROFILE_ID_ZERO) + element;
            return GetBool(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a general Boolean translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetGeneralBool(string translator, string element, bool setValue, bool OnlyPerformValidation)
        {
            // Strips one leading slash so the joined path has a single separator.
            CleanElementTag(ref element);
            // Profile id zero selects the general path "/Preferences/".
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(PreferencesManager.PREFMAN_PROFILE_ID_ZERO) + element;
            return SetBool(translator, prefTag, setValue, OnlyPerformValidation);
        }

        /// <summary>
        /// Get a general Integer translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetGeneralInteger(string translator, string element, ref int returnValue)
        {
            // Strips one leading slash so the joined path has a single separator.
            CleanElementTag(ref element);
            // Profile id zero selects the general path "/Preferences/".
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(PreferencesManager.PREFMAN_PROFILE_ID_ZERO) + element;
            return GetInteger(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a general Integer translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetGeneralInteger(string translator, string element, int setValue, bool OnlyPerformValidation)
        {
            // Strips one leading slash so the joined path has a single separator.
            CleanElementTag(ref element);
            // Profile id zero selects the general path "/Preferences/".
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(PreferencesManager.PREFMAN_PROFILE_ID_ZERO) + element;
            return SetInteger(translator, prefTag, setValue, OnlyPerformValidation);
        }

        /// <summary>
        /// Get a general Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetGeneralText(string translator, string element, ref string returnValue)
        {
            // Strips one leading slash so the joined path has a single separator.
            CleanElementTag(ref element);
            // Profile id zero selects the general path "/Preferences/".
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(PreferencesManager.PREFMAN_PROFILE_ID_ZERO) + element;
            return GetText(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a general Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetGeneralText(string translator, string element, string setValue, bool OnlyPerformValidation)
        {
            // Strips one leading slash so the joined path has a single separator.
            CleanElementTag(ref element);
            // Profile id zero selects the general path "/Preferences/".
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(PreferencesManager.PREFMAN_PROFILE_ID_ZERO) + element;
            return SetText(translator, prefTag, setValue, OnlyPerformValidation);
        }

        /// <summary>
        /// Get a general encrypted Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetGeneralEncryptedText(string translator, string element, ref string returnValue)
        {
            // Strips one leading slash so the joined path has a single separator.
            CleanElementTag(ref element);
            // Profile id zero selects the general path "/Preferences/".
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(PreferencesManager.PREFMAN_PROFILE_ID_ZERO) + element;
            return GetEncryptedText(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a general encrypted Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetGeneralEncryptedText(string translator, string element, string setValue)
        {
            // Strips one leading slash so the joined path has a single separator.
            CleanElementTag(ref element);
            // Profile id zero selects the general path "/Preferences/".
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(PreferencesManager.PREFMAN_PROFILE_ID_ZERO) + element;
            return SetEncryptedText(translator, prefTag, setValue);
        }

        /// <summary>
        /// Get a general translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetGeneralValue(string translator, string element, ref object returnValue)
        {
            // Strips one leading slash so the joined path has a single separator.
            CleanElementTag(ref element);
            // Profile id zero selects the general path "/Preferences/".
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(PreferencesManager.PREFMAN_PROFILE_ID_ZERO) + element;
            return GetValue(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a general Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetGeneralValue(string translator, string element, object setValue, bool OnlyPerformValidation)
        {
            // Strips one leading slash so the joined path has a single separator.
            CleanElementTag(ref element);
            // Profile id zero selects the general path "/Preferences/".
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(PreferencesManager.PREFMAN_PROFILE_ID_ZERO) + element;
            return SetValue(translator, prefTag, setValue, OnlyPerformValidation);
        }

        /// <summary>
        /// Get a profile Boolean translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetProfileBool(string translator, int profileId, string element, ref bool returnValue)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // A profileId of zero or below falls back to the general path. For example, profile 2
            // with "Port" gives "/Preferences2/Port".
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(profileId) + element;
            return GetBool(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a profile Boolean translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetProfileBool(string translator, int profileId, string element, bool setValue, bool OnlyPerformValidation)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // A non-positive profileId writes to the general path instead.
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(profileId) + element;
            return SetBool(translator, prefTag, setValue, OnlyPerformValidation);
        }

        /// <summary>
        /// Get a profile Integer translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetProfileInteger(string translator, int profileId, string element, ref int returnValue)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // A non-positive profileId reads from the general path.
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(profileId) + element;
            return GetInteger(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a profile Integer translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetProfileInteger(string translator, int profileId, string element, int setValue, bool OnlyPerformValidation)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // A non-positive profileId writes to the general path instead.
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(profileId) + element;
            return SetInteger(translator, prefTag, setValue, OnlyPerformValidation);
        }

        /// <summary>
        /// Get a profile Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetProfileText(string translator, int profileId, string element, ref string returnValue)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // A non-positive profileId reads from the general path.
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(profileId) + element;
            return GetText(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a profile Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetProfileText(string translator, int profileId, string element, string setValue, bool OnlyPerformValidation)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // A non-positive profileId writes to the general path instead.
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(profileId) + element;
            return SetText(translator, prefTag, setValue, OnlyPerformValidation);
        }

        /// <summary>
        /// Get a profile encrypted Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetProfileEncryptedText(string translator, int profileId, string element, ref string returnValue)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // A non-positive profileId reads from the general path.
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(profileId) + element;
            return GetEncryptedText(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a profile encrypted Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <returns>True if the value was set correctly.</returns>
        public bool SetProfileEncryptedText(string translator, int profileId, string element, string setValue)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // A non-positive profileId writes to the general path instead.
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(profileId) + element;
            return SetEncryptedText(translator, prefTag, setValue);
        }
        
        /// <summary>
        /// Get a profile translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetProfileValue(string translator, int profileId, string element, ref object returnValue)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // A non-positive profileId reads from the general path.
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(profileId) + element;
            return GetValue(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a profile Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetProfileValue(string translator, int profileId, string element, object setValue, bool OnlyPerformValidation)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // A non-positive profileId writes to the general path instead.
            string prefTag = PreferencesManager.FormatProfilePreferencesXpath(profileId) + element;
            return SetValue(translator, prefTag, setValue, OnlyPerformValidation);
        }

        /// <summary>
        /// Get a contract Boolean translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="contractId">The contract id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetContractBool(string translator, int profileId, int contractId, string element, ref bool returnValue)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // For example, profile 3, contract 8 and "Mode" give "/Preferences3/Contract8/Mode".
            // If either id is not positive, the path is the profile-level path.
            string prefTag = PreferencesManager.FormatProfileContractPreferencesXpath(profileId, contractId) + element;
            return GetBool(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a contract Boolean translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="contractId">The contract id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetContractBool(string translator, int profileId, int contractId, string element, bool setValue, bool OnlyPerformValidation)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // If either id is not positive, the write goes to the profile path, not to a contract.
            string prefTag = PreferencesManager.FormatProfileContractPreferencesXpath(profileId, contractId) + element;
            return SetBool(translator, prefTag, setValue, OnlyPerformValidation);
        }

        /// <summary>
        /// Get a contract Integer translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="contractId">The contract id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetContractInteger(string translator, int profileId, int contractId, string element, ref int returnValue)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // If either id is not positive, the read comes from the profile path.
            string prefTag = PreferencesManager.FormatProfileContractPreferencesXpath(profileId, contractId) + element;
            return GetInteger(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a contract Integer translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="contractId">The contract id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetContractInteger(string translator, int profileId, int contractId, string element, int setValue, bool OnlyPerformValidation)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // If either id is not positive, the write goes to the profile path.
            string prefTag = PreferencesManager.FormatProfileContractPreferencesXpath(profileId, contractId) + element;
            return SetInteger(translator, prefTag, setValue, OnlyPerformValidation);
        }

        /// <summary>
        /// Get a contract Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="contractId">The contract id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetContractText(string translator, int profileId, int contractId, string element, ref string returnValue)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // If either id is not positive, the read comes from the profile path.
            string prefTag = PreferencesManager.FormatProfileContractPreferencesXpath(profileId, contractId) + element;
            return GetText(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a contract Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="contractId">The contract id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetContractText(string translator, int profileId, int contractId, string element, string setValue, bool OnlyPerformValidation)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // If either id is not positive, the write goes to the profile path.
            string prefTag = PreferencesManager.FormatProfileContractPreferencesXpath(profileId, contractId) + element;
            return SetText(translator, prefTag, setValue, OnlyPerformValidation);
        }

        /// <summary>
        /// Get a contract encrypted Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="contractId">The contract id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetContractEncryptedText(string translator, int profileId, int contractId, string element, ref string returnValue)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // If either id is not positive, the read comes from the profile path.
            string prefTag = PreferencesManager.FormatProfileContractPreferencesXpath(profileId, contractId) + element;
            return GetEncryptedText(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a contract encrypted Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="contractId">The contract id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <returns>True if the value was set correctly.</returns>
        public bool SetContractEncryptedText(string translator, int profileId, int contractId, string element, string setValue)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // If either id is not positive, the write goes to the profile path.
            string prefTag = PreferencesManager.FormatProfileContractPreferencesXpath(profileId, contractId) + element;
            return SetEncryptedText(translator, prefTag, setValue);
        }

        /// <summary>
        /// Get a contract translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="contractId">The contract id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to read.</param>
        /// <param name="returnValue">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetContractValue(string translator, int profileId, int contractId, string element, ref object returnValue)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // If either id is not positive, the read comes from the profile path.
            string prefTag = PreferencesManager.FormatProfileContractPreferencesXpath(profileId, contractId) + element;
            return GetValue(translator, prefTag, ref returnValue);
        }

        /// <summary>
        /// Set a general contract Text translator value.
        /// </summary>
        /// <param name="translator">The translator name.</param>
        /// <param name="profileId">The profile id to use when calculating the xpath used to read the element.</param>
        /// <param name="contractId">The contract id to use when calculating the xpath used to read the element.</param>
        /// <param name="element">Element to set.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="OnlyPerformValidation">Forces only the validation of the setValue without actually setting the value.</param>
        /// <returns>True if the value was set correctly.</returns>
        /// <remarks>The caller must get the current value of the element after calling this function. The caller should check the 
        /// value before performing any save operations. If the return value does not match setValue, then the
        /// function did not perform validation. Invalid preference settings in enterprise MSI's has a negative affect on client
        /// application.</remarks>
        public bool SetContractValue(string translator, int profileId, int contractId, string element, object setValue, bool OnlyPerformValidation)
        {
            // A leading slash on the element is removed before joining.
            CleanElementTag(ref element);
            // If either id is not positive, the write goes to the profile path.
            string prefTag = PreferencesManager.FormatProfileContractPreferencesXpath(profileId, contractId) + element;
            return SetValue(translator, prefTag, setValue, OnlyPerformValidation);
        }

        /// <summary>
        /// Remove the forward slash from the start of a 'XML element field'
        /// </summary>
        /// <param name="xpathElement">The xpath element to clean.</param>
        private void CleanElementTag(ref string xpathElement)
        {
            // Only one slash is removed. For example, "//A" becomes "/A", and the joined path then
            // contains "//".
            if (xpathElement.StartsWith("/"))
            {
                xpathElement = xpathElement.Remove(0, 1);
            }
        }

        /// <summary>
        /// Get an XML element.
        /// </summary>
        /// <param name="Scope">The scope in which to read the XML element.</param>
        /// <param name="XPath">The XPath that references the element to be read.</param>
        /// <param name="ReturnValue">The XML element value.</param>
        /// <returns>True if the XML element was successfully read. False otherwise.</returns>
        public bool GetXml(PreferenceScope Scope, string XPath, ref string ReturnValue)
        {
            try
            {
                // ReturnValue is replaced only when the engine call succeeds. On an exception it
                // keeps the caller's value.
                ReturnValue = ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).
                                    GetElementXml(Scope, XPath);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set an XML element.
        /// </summary>
        /// <param name="Scope">The scope in which to set the XML element.</param>
        /// <param name="XPath">The XPath that references the element to be set.</param>
        /// <param name="SetValue">The value to set the element to.</param>
        /// <returns>True if the XML element was successfully set. False otherwise.</returns>
        public bool SetXml(PreferenceScope Scope, string XPath, string SetValue)
        {
            try
            {
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).
                    SetElementXml(Scope, XPath, SetValue);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Save all preferences changes to the registry for the specified scope.
        /// </summary>
        /// <param name="scope">The scope to save.</param>
        /// <returns>True, if the registry contents were updated.</returns>
        public bool Save(PreferenceScope scope)
        {
            try
            {
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).Save(scope);
                // Only a General-scope save also asks the engine to re-apply its log settings.
                // Saving any other scope skips that step.
                if (PreferenceScope.PrefScope_General == scope)
                {
                    ((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).ChangeLogSettings();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Save all translator preferences changes to the registry for the specified translator.
        /// </summary>
        /// <param name="translator">The translator to save.</param>
        /// <returns>True, if the registry contents were updated.</returns>
        public bool Save(string translator)
        {
            try
            {
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).SaveTrans(translator);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Revert any unsaved changes to the preferences for the specified scope.
        /// </summary>
        /// <param name="scope">The scope to revert.</param>
        /// <returns>True, if the unsaved changes are reverted.</returns>
        public bool Revert(PreferenceScope scope)
        {
            try
            {
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).Revert(scope);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Revert any unsaved changes to the preferences for the specified translator.
        /// </summary>
        /// <param name="translator">The translator to revert.</param>
        /// <returns>True, if the unsaved changes are reverted.</returns>
        public bool Revert(string translator)
        {
            try
            {
                ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).RevertTrans(translator);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get any translator XML element.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <param name="contractId">The contract id.</param>
        /// <param name="appId">The application id.</param>
        /// <param name="XPath">The xPath that references the element to be read.</param>
        /// <param name="xmlString">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool GetTransXml(int profileId, int contractId, int appId, string XPath, ref string xmlString)
        {
            // Unlike the other wrappers, success here comes from the engine's return code. A
            // non-zero return means success, and any exception leaves ret at 0, which gives false.
            long ret = 0;
            try
            {
                ret = ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).
                                        GetTransXml(profileId, contractId, appId, XPath, ref xmlString);
            }
            catch (Exception)
            {
            }
            return (ret != 0) ? true : false;
        }

        /// <summary>
        /// Set any translator XML element.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <param name="contractId">The contract id.</param>
        /// <param name="appId">The application id.</param>
        /// <param name="XPath">The xPath that references the element to be read.</param>
        /// <param name="xmlString">The value of the element.</param>
        /// <returns>True if the value was successfully read. False otherwise.</returns>
        public bool SetTransXml(int profileId, int contractId, int appId, string XPath, ref string xmlString)
        {
            // Success comes from the engine's non-zero return code. xmlString is passed by ref but
            // only read, and an exception yields false.
            long ret = 0;
            try
            {
                ret = ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).
                                        SetTransXml(profileId, contractId, appId, XPath, xmlString);
            }
            catch (Exception)
            {
            }
            return (ret != 0) ? true : false;
        }

        /// <summary>
        /// Gets a translated string.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <param name="contractId">The contract id.</param>
        /// <param name="appId">The application id.</param>
        /// <param name="resId">The resource id.</param>
        /// <param name="retString">The returned string value.</param>
        /// <returns>True if the string was successfully read. False otherwise.</returns>
        public bool GetTransText(int profileId, int contractId, int appId, int resId, ref string retString)
        {
            // A non-zero engine return means success. retString is changed only if the engine sets
            // it, and exceptions give false.
            long ret = 0;
            try
            {
                ret = ((IRPreferencesManager)(((IRXCPCSync3)SyncObject.Instance._xcSyncEngine).PreferencesManager)).GetTransText(profileId, contractId, appId, resId, ref retString);
            }
            catch (Exception)
            {
            }
            return (ret != 0) ? true : false;
        }
    }
}
