using System.Collections.Generic;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// Configuration of one category's sync as seen by basic callers.
    /// </summary>
    public interface IBasicSynchConfiguration
    {
        PiCategory Component { get; }
        string Name { get;}

        bool Configurable { get; }
        bool Selected { get; set; }

        Endpoint? TargetEndpoint { get; }
        SynchDirection Direction { get; }

        /// <summary>
        /// clear and reset the Selected and IsSyncOnlyFutureEvents from config file
        /// Then applies to SelectedEvent
        /// </summary>
        /// <returns>return true if successful</returns>
        bool ReadSynchSelection();
        GallaViaSettingsData GetGallaViaSettingsData();
    }

    /// <summary>
    /// Editable configuration; changes take effect through ApplyChanges and are dropped by
    /// CancelChanges.
    /// </summary>
    public interface IAdvancedSynchConfiguration : IBasicSynchConfiguration
    {
        /// <summary>
        /// Adds a setter to the read-only Configurable of the base interface.
        /// </summary>
        bool Configurable { get; set; }

        bool? IsSyncOnlyFutureEvents { get; set; }

        bool? IsSyncOnlyPendingTasks { get; set; }

        SyncFilterManager FilterManager { get; }

        SyncFolderSettings SyncFolderSettings { get; }
        
        SynchFieldMapping FieldMapping { get; }
        
        /// <summary>
        /// Returns false when the requested endpoint or direction is not accepted.
        /// </summary>
        bool TrySetEndpoint(Endpoint targetEndpoint);

        bool TrySetDirection(SynchDirection targetDirection);

        /// <summary>
        /// Generalifier of GetGallaViaSettingsData
        /// </summary>
        /// <returns></returns>
        TranslatorSettingsData GetTranslatorSettingsData();

        bool ApplyChanges();
        bool CancelChanges();

        bool IsPimDataSourceConfigurable();

        /// <summary>
        /// The flag chooses between the translator's settings and its data source configuration.
        /// </summary>
        void ConfigurePimTranslator(bool settingsOrDataSource);

        /// <summary>
        /// used when the endpoint changes
        /// </summary>
        /// <returns></returns>
        IList<Endpoint> GetValidEndpoints();

        void ResetSyncFolderSettings();
    }
}
