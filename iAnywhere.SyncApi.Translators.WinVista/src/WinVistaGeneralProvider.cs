namespace iAnywhere.SyncApi.Translators.WinVista
{
    using System;

    using iAnywhere.SyncApi.Configuration;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Provider class for managing configurations related software.
    /// </summary>
    [ComVisible(false)]
    public class WinVistaGeneralProvider : GeneralProvider
    {
        /// <summary>
        /// Translator type identifier.
        /// </summary>
        public const int TranslatorType = 441;

        /// <summary>
        /// Preferences manager used to store the configuration.
        /// </summary>
        private PreferencesManager preferenceManager;

        /// <summary>
        /// Default constructor
        /// </summary>
        public WinVistaGeneralProvider()
            : base()
        {
            // Uses the same shared preferences manager as the data-source provider, so Save writes
            // values set through either one.
            preferenceManager = SyncObject.Instance.GetPreferencesManager();
        }

        /// <summary>
        /// Windows Vista specific overrides.
        /// </summary>
        public string BrowseDialogFilter
        {
            // The string holds pairs of label and pattern separated by bars, in the dialog-filter
            // format; .ics files are listed first and act as the default choice.
            get { return "Calendar Files (*.ics)|*.ics|All Files (*.*)|*.*"; }
        }

        /// <summary>
        /// Saves the configuration to the sync config path.
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            try
            {
                // Any exception from the save is caught and reported as false, so callers cannot
                // tell it apart from an ordinary failed save.
                return preferenceManager.Save(TransConsts.TranslatorShortName);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
