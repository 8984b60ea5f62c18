/*
 * Defines a holder for one conflicting content type, with its resolution options and the chosen
 * resolution. It also defines a wizard page view model that shows a localized conflict
 * description. The page hands its wizard window to the base navigation view model, and its closed
 * handler detaches itself from whichever window raised the event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;

namespace CalneVio.DataSync.Organizer.ViewModel.DeviceSwitch
{
    public class ConflictingContentInfo
    {
        public string Type { get; private set; }
        public List<string> ResolutionOptions { get; private set; }
        public string SelectedResolution { get; set; }
        internal ConflictingContentInfo(string type)
        {
            Type = type;
        }
    }

    public class ForeignDataRestoreOptionsViewModel : NavigationViewModel
    {
        public String ConflictDescription { get; private set; }

        public List<String> ConflictingContents { get; private set; }

        public ForeignDataRestoreOptionsViewModel(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            ConflictDescription = Resources.Language.ConflictDescriptionFormat;
        }

        private void OnWizardWindowClosed(object sender, EventArgs e)
        {
            WizardWindow wizardWindow = sender as WizardWindow;
            if (wizardWindow != null)
            {
                // Unsubscribing ends the closed window's reference to this handler; a sender that
                // is not a WizardWindow is ignored.
                wizardWindow.Closed -= OnWizardWindowClosed;
            }
        }

        public ICommand NextCommand { get; private set; }
    }
}
