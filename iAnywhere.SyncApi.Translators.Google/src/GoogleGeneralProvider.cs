/*
 * Google general provider whose Save flushes the translator's preferences through the preferences
 * manager, turning any exception into false.
 */
using System;

using iAnywhere.SyncApi.Configuration;

namespace iAnywhere.SyncApi.Translators.Google
{
    public class GoogleGeneralProvider : GeneralProvider
    {
        public const int TranslatorType = 231;
        private PreferencesManager preferenceManager;

        public GoogleGeneralProvider()
        {
            preferenceManager = SyncObject.Instance.GetPreferencesManager();
        }
        public bool Save()
        {
            try
            {
                // Returns the manager's own result when no exception is thrown.
                return preferenceManager.Save(TransConsts.TranslatorShortName);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

}
