using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Utilities;
using CalneVio.Common.Commands.InternalCommands;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Services.Device;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class AvailableEndpointVM : ViewModelBase
    {
        public Endpoint Endpoint { get; private set; }

        public string OutlookProfile { get; private set; }

        public string DisplayName { get; private set; }

        public AvailableEndpointVM(Endpoint endpoint, string outlookProfile)
        {
            Endpoint = endpoint;
            DisplayName = OrganizerModel.GetEndPointNames(endpoint);
            OutlookProfile = outlookProfile;
        }

        /// <summary>
        /// Outlook entries need a profile name to tell several Outlook profiles apart in the list.
        /// </summary>
        public override string ToString()
        {
            if (Endpoint == Endpoint.OutlookTranslator)
            {
                Validate.AssertIsNotNullOrEmpty(OutlookProfile);
                return string.Format(Resources.Language.OutlookTranslatorWithProfileFormat, DisplayName, OutlookProfile);
            }
            else
            {
                return DisplayName;
            }
        }
    }

    public class SyncProfileConfigurationViewModel : ViewModelBase
    {
        private AvailableEndpointVM _selectedEndpoint;
        private readonly IList<Endpoint> _endpoints;

        /// <summary>
        /// List of available translators for this synchronization profile given this desktop
        /// </summary>
        public List<AvailableEndpointVM> Endpoints { get; private set; }

        /// <summary>
        /// The currently selected translator
        /// </summary>
        public AvailableEndpointVM SelectedEndpoint
        {
            get
            {
                return _selectedEndpoint;
            }
            set
            {
                if (_selectedEndpoint == value)
                {
                    return;
                }
                _selectedEndpoint = value;
                OnPropertyChanged("SelectedEndpoint");
            }
        }

        /// <summary>
        /// Signifies that the last dialog was not cancelled
        /// </summary>
        public bool DialogResult { get; set; }

        /// <summary>
        /// Whether or not there were any critical errors
        /// </summary>
        public bool FailedToStart { get; set; }

        /// <summary>
        /// Whether or not to show the warning about the Calendar
        /// </summary>
        public bool ShowCalendarDuplicationWarning { get; private set; }

        /// <summary>
        /// Whether or not at least one endpoint is available for configuration
        /// </summary>
        public bool HasAvailableEndpoints
        {
            get
            {
                return Endpoints != null && Endpoints.Count > 0;
            }
        }

        /// <summary>
        /// On a null endpoint list FailedToStart is set and Endpoints stays null, which
        /// HasAvailableEndpoints reports as none.
        /// </summary>
        public SyncProfileConfigurationViewModel(SynchEngine engine, SynchProfile profile, IDevice device)
        {
            DialogResult = false;

            // determine if the calendar duplication warning is required
            var d = new HasDeviceExecutedOneWayPimSyncCommandData { Device = device };
            HasDeviceExecutedOneWayPimSyncCommand.Execute(d);
            ShowCalendarDuplicationWarning = d.HasDeviceExecutedOneWayPimSync;

            // Get available endpoints
            if (profile == null)
            {
                LogService.Logger.Error("SyncProfileConfigurationViewModel given a null profile");
            }

            _endpoints = EndpointManager.GetAllAvailableEndpoints(engine);

            if (_endpoints == null)
            {
                LogService.Logger.Error(
                    "Failed to retrieve available endpoints (iAnywhere must have failed to start)");
                FailedToStart = true;
                return;
            }

            Endpoints = new List<AvailableEndpointVM>();

            // Add endpoints to available list
            foreach (var endpoint in _endpoints)
            {
                // special case for showing Outlook translators
                if (endpoint == Endpoint.OutlookTranslator)
                {
                    var outlookProfiles = OutlookUtility.GetOutlookProfiles(engine);
                    foreach (var profileIter in outlookProfiles)
                    {
                        // Add every available outlook profile
                        Endpoints.Add(new AvailableEndpointVM(endpoint, profileIter));
                    }
                }
                else
                {
                    // Only Outlook Express and New Windows pass besides Outlook; every other
                    // endpoint is left out.
                    switch (endpoint)
                    {
                        // Outlook Express and New Windows are offered
                        case Endpoint.OutlookExpressTranslator:
                        case Endpoint.NewWindowsTranslator:
                            break;

                        // Filter out all others, Lotus Notes included
                        default:
                            continue;
                    }

                    Endpoints.Add(new AvailableEndpointVM(endpoint, null));
                }
            }

            // is there a profile associated with this sync request?
            if (profile != null && profile.OverallEndpoint != null)
            {
                // match the existing profile
                if (profile.OverallEndpoint.Value == Endpoint.OutlookTranslator)
                {
                    // For Outlook the profile name must also match; no match leaves
                    // SelectedEndpoint null.
                    SelectedEndpoint =
                       Endpoints.FirstOrDefault(
                           x =>
                           x.Endpoint == profile.OverallEndpoint.Value && x.OutlookProfile == profile.OverallOutlookProfile);
                }
                else
                {
                    SelectedEndpoint =
                       Endpoints.FirstOrDefault(
                           x => x.Endpoint == profile.OverallEndpoint.Value);
                }
            }
            else
            {
                // default to first item
                SelectedEndpoint = Endpoints.FirstOrDefault();
            }
        }
    }
}
