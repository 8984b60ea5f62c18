/*
 * Holds one sync service's settings for the UI. The constructor stores the name, custom-options
 * flag and endpoint, and derives the display name from the endpoint and category and the
 * automation ID from the endpoint's string form. It starts with no profiles, the empty selected
 * profile and both filters off.
 */
using System;
using System.Collections.Generic;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    internal class SyncConfig
    {
        public SyncConfig(string name, Endpoint endpoint, bool customOptions, bool profileSelection, PiCategory category)
        {
            this.ServiceName = name;
            this.HasCustomOptions = customOptions;

            this.endpoint = endpoint;
            this.DisplayName = OrganizerModel.GetEndPointNames(endpoint, category);
            this.AutomationID = endpoint.ToString();

            this.SupportsProfileSelection = profileSelection;
            // Starts empty even when profile selection is supported, so callers must fill it.
            this.AvailableProfiles = new List<String>();
            this.SelectedProfile = "";

            this.SupportsEventsFilter = false;
            this.SupportsTasksFilter = false;
        }

        /// <summary>
        /// Localized display name for UI
        /// </summary>
        public String DisplayName
        {
            get; set;
        }

        public String ServiceName
        {
            get; set;
        }

        public bool HasCustomOptions
        {
            get; set;
        }

        public bool SupportsProfileSelection
        {
            get; set;
        }

        public List<String> AvailableProfiles
        {
            get; set;
        }
        
        /// <summary>
        /// Selected Profile for the UI.
        /// Defaults to "" which indicates the default profile
        /// </summary>
        public String SelectedProfile
        {
            get; set;
        }

        /// <summary>
        /// DisplayName and AutomationID are computed from this once in the constructor, so changing
        /// it later leaves them stale.
        /// </summary>
        internal Endpoint endpoint;

        public String AutomationID
        {
            get; set;
        }

        public bool SupportsEventsFilter
        {
            get; set;
        }

        public bool SupportsTasksFilter
        {
            get; set;
        }
    }
}
