/*
 * Identifies this translator by type number 221, which GrpWseProfileProvider compares with the
 * global default translator type, and saves the translator's preferences.
 */
using System;
using iAnywhere.SyncApi.Configuration;

namespace iAnywhere.SyncApi.Translators.GrpWse
{
    public class GrpWseGeneralProvider : GeneralProvider
    {
        public const int TranslatorType = 221;

        private PreferencesManager _preferencesManager;

        public GrpWseGeneralProvider()
            : base()
        {
            _preferencesManager = SyncObject.Instance.GetPreferencesManager();
        }

        #region Methods

        public bool Save()
        {
            // Any exception from the preferences manager is turned into false.
            try
            {
                return _preferencesManager.Save(TransConsts.TranslatorShortName);
            }
            catch (System.Exception)
            {
                return false;
            }          
        }

        #endregion
    }
}
