/*
 * Hands out settings view models for a translator endpoint and data category, choosing the
 * concrete type by endpoint. The constructor reads two on/off switches from a per-user registry
 * key. One switch decides whether some endpoints get their dedicated view model or a generic one.
 * The other decides whether GetViewModel caches one view model per endpoint and category or builds
 * a fresh one on every call. Both switches stay off when the key or a value is absent, so by
 * default nothing is reused and the generic type is used wherever there is a choice.
 */
using System;
using System.Collections.Generic;
using CalneVio.DataSync.PiSynchFacade;
using Microsoft.Win32;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// Creates and stores a set of <see cref="TranslatorSettingViewModel"/> objects to be used by the Translator Settings V/C.
    /// </summary>
    internal class ConfigViewModelChooserUtility
    {
        /// <summary>
        /// Retreives the current <see cref="IAdvancedSynchConfiguration"/> C/M.
        /// </summary>
        private IAdvancedSynchConfiguration ConfigBase { get; set; }

        private SynchEngine _engine;
        private bool _useIntegratedSettingUi;
        private bool _reuseSettingViewModels;
        /// <summary>
        /// Cache used only when reuse is on, keyed by endpoint and then by category; each pair
        /// holds the single view model returned for it.
        /// </summary>
        private Dictionary<Endpoint, Dictionary<PiCategory, TranslatorSettingViewModel>> lookupObjects;

        /// <summary>
        /// Initializes a new ConfigViewModelChoiceUtility object.
        /// </summary>
        /// <param name="engine">The engine to get settings from.</param>
        public ConfigViewModelChooserUtility(SynchEngine engine)
        {
            _engine = engine;

            // OpenSubKey returns null when the key does not exist, which skips the loop and leaves
            // both switches at false.
            RegistryKey syncRegKey = Registry.CurrentUser.OpenSubKey(@"Software\Research In Motion\Gallavia\Synchronize\iAnywhere");
            if (syncRegKey != null)
            {
                string[] regValues = syncRegKey.GetValueNames();
                foreach (string regValue in regValues)
                {
                    // Value names are matched case-insensitively, so "useintegratedsettingui"
                    // counts as well.
                    if (string.Compare(regValue, "UseIntegratedSettingUi", true) == 0)
                    {
                        // A switch turns on only for a DWORD value that is non-zero, so a string
                        // "1" or a DWORD 0 leaves it off. The kind check also keeps the int cast
                        // from failing on a value of another kind.
                        _useIntegratedSettingUi = (syncRegKey.GetValueKind(regValue) == RegistryValueKind.DWord) && ((int)syncRegKey.GetValue(regValue) != 0);
                    }
                    else if (string.Compare(regValue, "ReuseSettingViewModels", true) == 0)
                    {
                        _reuseSettingViewModels = (syncRegKey.GetValueKind(regValue) == RegistryValueKind.DWord) && ((int)syncRegKey.GetValue(regValue) != 0);
                    }
                }
            }

            lookupObjects = new Dictionary<Endpoint, Dictionary<PiCategory, TranslatorSettingViewModel>>();
        }

        /// <summary>
        /// Retrieves the appropriate <see cref="TranslatorSettingViewModel"/> for the given endpoint and category.
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public TranslatorSettingViewModel GetViewModel(Endpoint endpoint, PiCategory category)
        {
            // With reuse on, the first request for a pair creates and stores the view model and
            // later requests return that same instance, e.g. two calls for one endpoint with
            // Contacts give one object. With reuse off, every call builds a new one.
            if (_reuseSettingViewModels)
            {
                if (!lookupObjects.ContainsKey(endpoint))
                {
                    lookupObjects.Add(endpoint, new Dictionary<PiCategory, TranslatorSettingViewModel>());
                }

                if (!lookupObjects[endpoint].ContainsKey(category))
                {
                    lookupObjects[endpoint].Add(category, GetNewViewModel(endpoint, category));
                }

                return lookupObjects[endpoint][category];
            }
            else
            {
                return GetNewViewModel(endpoint, category);
            }
        }

        /// <summary>
        /// Retrieves the appropriate <see cref="TranslatorSettingViewModel"/> for the given endpoint and category.
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        private TranslatorSettingViewModel GetNewViewModel(Endpoint endpoint, PiCategory category)
        {
            // Endpoints not listed here throw NotImplementedException, which reaches the caller of
            // GetViewModel before anything is cached.
            switch (endpoint)
            {
                case Endpoint.Google:
                    // When the integrated-setting switch is off, this endpoint gets the generic
                    // settings view model instead of its own type; the same choice is made for one
                    // more endpoint further down.
                    if (!_useIntegratedSettingUi)
                    {
                        return new GenericTranslatorSettingsViewModel(endpoint, category);
                    }
                    else
                    {
                        return new GoogleSettingsViewModel(endpoint, category);
                    }

                case Endpoint.Groupwise:
                    return new GroupwiseSettingViewModel(endpoint, category);

                case Endpoint.LotusNotes:
                    return new LotusNotesSettingViewModel(endpoint, category);

                case Endpoint.Outlook:
                    return new OutlookSettingViewModel(endpoint, category);

                case Endpoint.ActiveSyncNativeApp:
                    return new WinNativeAppSettingViewModel(endpoint, category);

                case Endpoint.Yahoo:
                    if (!_useIntegratedSettingUi)
                    {
                        return new GenericTranslatorSettingsViewModel(endpoint, category);
                    }
                    else
                    {
                        return new YahooSettingsViewModel(endpoint, category);
                    }

                case Endpoint.OutlookExpress:
                    return new OutlookExpressSettingViewModel(endpoint, category);

                default:
                    throw new NotImplementedException();
            }
        }
    }
}
