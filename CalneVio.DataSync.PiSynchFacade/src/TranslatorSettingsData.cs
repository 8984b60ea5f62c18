using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Contracts;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// Base of the per-translator settings: the profile, contract and application the settings
    /// belong to, and the translator's preferences (by TranslatorName). Every access runs on the
    /// engine thread; settings made for a translator interaction have no engine, since the
    /// interaction already runs there.
    /// </summary>
    public abstract class TranslatorSettingsData
    {
        internal SynchEngine _engine;

        /// <summary>Name the translator's preferences are kept under.</summary>
        internal abstract string TranslatorName { get; }

        public PiCategory PiCategory { get; private set; }
        public int ProfileId { get; private set; }
        public int ContractId { get; private set; }
        public int AppId { get; private set; }
        public int TranslatorId { get; private set; }

        /// <summary>Set by the UI when the user cancelled the settings (an interaction is then answered Cancel).</summary>
        public bool IsCanceled { get; set; }

        /// <summary>True for settings made around the providers of a translator interaction.</summary>
        protected bool IsTranslatorInteraction
        {
            get { return _engine == null; }
        }

        /// <summary>Settings of the translator the configuration's contract syncs with.</summary>
        protected TranslatorSettingsData(SynchEngine engine, SyncObject syncObject_, IBasicSynchConfiguration configBase, SynchProfile profile)
        {
            _engine = engine;
            PiCategory = configBase.Component;
            AccessProperty(delegate
            {
                ProfileId = SyncAPI.ActiveProfile.Id;
                Contract contract = profile.GetContract(configBase.Component);
                if (contract != null)
                {
                    ContractId = contract.ContractId;
                    AppId = contract.OtherSyncAppId;
                    TranslatorId = contract.GetOtherTransId();
                }
            });
        }

        protected TranslatorSettingsData(SynchEngine engine, SyncObject syncObject_, int profileId, int contractId, int appId, int translatorId)
        {
            _engine = engine;
            ProfileId = profileId;
            ContractId = contractId;
            AppId = appId;
            TranslatorId = translatorId;
        }

        /// <summary>Runs the access on the engine thread (or at once during an interaction).</summary>
        protected void AccessProperty(SynchEngine.Action access)
        {
            if (IsTranslatorInteraction)
            {
                access();
            }
            else
            {
                _engine.EnqueueTaskSynchronous(access);
            }
        }

        /// <summary>Writes which profile, contract, application and translator the settings are for to the sync log.</summary>
        protected void DumpData()
        {
            SyncObject.Instance.SyncLog.LogMessage(1, string.Format("TORRORA::: {0} settings: Profile Id = {1}, Contract Id = {2}, App Id = {3}, Translator Id = {4}",
                TranslatorName, ProfileId, ContractId, AppId, TranslatorId));
        }

        /// <summary>Drops the translator's preference changes that were not saved.</summary>
        public virtual void Cancel()
        {
            AccessProperty(delegate { SyncObject.Instance.GetPreferencesManager().Revert(TranslatorName); });
        }

        /// <summary>Writes the translator's preferences.</summary>
        public virtual bool Save()
        {
            bool result = false;
            AccessProperty(delegate { result = SyncObject.Instance.GetPreferencesManager().Save(TranslatorName); });
            return result;
        }

        protected bool GetText(string xpath, bool encrypted, ref string value)
        {
            bool result = false;
            string text = value;
            AccessProperty(delegate
            {
                PreferencesManager preferences = SyncObject.Instance.GetPreferencesManager();
                result = encrypted ? preferences.GetEncryptedText(TranslatorName, xpath, ref text) : preferences.GetText(TranslatorName, xpath, ref text);
            });
            value = text;
            return result;
        }

        protected bool SetText(string xpath, bool encrypted, string value)
        {
            bool result = false;
            AccessProperty(delegate
            {
                PreferencesManager preferences = SyncObject.Instance.GetPreferencesManager();
                result = encrypted ? preferences.SetEncryptedText(TranslatorName, xpath, value) : preferences.SetText(TranslatorName, xpath, value, false);
            });
            return result;
        }

        protected bool GetBool(string xpath, ref bool value)
        {
            bool result = false;
            bool boolValue = value;
            AccessProperty(delegate { result = SyncObject.Instance.GetPreferencesManager().GetBool(TranslatorName, xpath, ref boolValue); });
            value = boolValue;
            return result;
        }

        protected bool SetBool(string xpath, bool value)
        {
            bool result = false;
            AccessProperty(delegate { result = SyncObject.Instance.GetPreferencesManager().SetBool(TranslatorName, xpath, value, false); });
            return result;
        }
    }
}
