/*
 * Backs the dialog that edits one sync section's direction, conflict resolution, calendar sync
 * period and folder settings. The constructor opens an editable configuration from the profile
 * with the engine access token. It seeds each selection from the section's stored configuration,
 * writing the fields directly instead of going through the setters. After that, the direction and
 * conflict setters offer the user's choice to the editable configuration and keep the old
 * selection if it is refused. A direction change rebuilds the conflict list and reselects a
 * resolution. Editing ends with SaveConfiguration, which applies the changes, or RevertChanges,
 * which cancels them.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Microsoft.Practices.Unity;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Common.ViewModel;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class SyncCategoryConfigurationViewModel : ViewModelBase
    {
        private SyncDirectionVM _selectedSyncDirection;
        private SyncConflictResolutionVM _selectedConflictResolution;
        private SyncPeriodOptionVM _selectedSyncPeriod;
        /// <summary>
        /// Editable configuration returned by BeginConfiguration in the constructor; every setter
        /// writes to it, and SaveConfiguration or RevertChanges ends the edit.
        /// </summary>
        private IAdvancedSynchConfiguration _synchConfiguration;
        private SyncSectionViewModel _synchSection;
        private SynchProfile _profile;
        private SynchEngine _engine;
        private IDeviceViewModel _deviceVM;
        /// <summary>
        /// Its AccessToken is passed with every TrySet call made on the editable configuration.
        /// </summary>
        private ISyncEngineToken _syncToken;

        public string Title
        {
            get;
            set;
        }

        public string AutomationIDBase
        {
            get;
            set;
        }

        /// <summary>
        /// True only when the section's configuration is a calendar configuration; set once in the
        /// constructor.
        /// </summary>
        public bool ShowSyncPeriodOption { get; private set; }

        public List<SyncDirectionVM> SyncDirections { get; private set; }

        public List<SyncConflictResolutionVM> SyncConflictResolutions { get; private set; }

        public List<SyncPeriodOptionVM> SyncPeriodOptions { get; private set; }

        public SyncDirectionVM SelectedSyncDirection
        {
            get
            {
                return _selectedSyncDirection;
            }

            // The field is assigned first because TrySetDirection reads it, then restored if the
            // configuration refuses the change. PropertyChanged is raised either way, so a bound
            // control shows whichever value stands.
            set
            {
                if (_selectedSyncDirection == value)
                {
                    return;
                }

                SyncDirectionVM prevSelectedSyncDirection = _selectedSyncDirection;
                _selectedSyncDirection = value;
                if (!this.TrySetDirection())
                {
                    _selectedSyncDirection = prevSelectedSyncDirection;
                }

                LogService.Logger.InfoFormat("[User UI Activation][Configuration page]: User clicked on Synch Direction to change selection from {0} to {1}", prevSelectedSyncDirection.EnumValue, value.EnumValue);
                OnPropertyChanged("SelectedSyncDirection");

                // RefreshConflictResolutions builds new option objects, so the old choice can only
                // be matched by its enum value. Example: moving from TwoWay to Export while
                // UsePhoneItem is chosen leaves DoNotModify and UseDesktopItem, plus NotifyUser
                // for calendars. No match is found, so the direction default below picks
                // UseDesktopItem.
                SyncConflictResolutionVM prevSelectedConflictResolution = _selectedConflictResolution;
                RefreshConflictResolutions();
                if (prevSelectedConflictResolution != null)
                {
                    // try to keep the same conflict resolution option after the change of sync direction.
                    this.SelectedConflictResolution = this.SyncConflictResolutions.FirstOrDefault(x => x.EnumValue == prevSelectedConflictResolution.EnumValue);
                }

                // Each preferred option is in the list built for its direction. If the
                // configuration refuses it, the selection stays null and the final fallback runs.
                if (this.SelectedConflictResolution == null && _selectedSyncDirection != null)
                {
                    // Order matters.
                    TorroraResolutionOptions desiredConflictResolution;

                    switch (this._selectedSyncDirection.EnumValue)
                    {
                        case SynchDirectionUI.TwoWay:
                            desiredConflictResolution = TorroraResolutionOptions.UsePhoneItem;
                            break;
                        case SynchDirectionUI.Import:
                            desiredConflictResolution = TorroraResolutionOptions.UsePhoneItem;
                            break;
                        case SynchDirectionUI.Export:
                            desiredConflictResolution = TorroraResolutionOptions.UseDesktopItem;
                            break;
                        default:
                            desiredConflictResolution = TorroraResolutionOptions.DoNotModify;
                            break;
                    }

                    this.SelectedConflictResolution = this.SyncConflictResolutions.FirstOrDefault(x => x.EnumValue == desiredConflictResolution);
                }

                // Last fallback is the first option, which is always DoNotModify because the list
                // is built starting with it.
                if (this.SelectedConflictResolution == null)
                {
                    this.SelectedConflictResolution = this.SyncConflictResolutions.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Rebuilds the conflict options for the current direction. Import drops UseDesktopItem,
        /// Export drops UsePhoneItem, and a null direction keeps both. Only the Calendar category
        /// adds NotifyUser. It reads _synchSection, so it must not run before the constructor
        /// assigns that field.
        /// </summary>
        private void RefreshConflictResolutions()
        {
            var conflictResolutions = new List<SyncConflictResolutionVM>()
            {
                new SyncConflictResolutionVM()
                {
                  EnumValue = TorroraResolutionOptions.DoNotModify,
                  DisplayName = Resources.Language.ConflictResolveOptionExclude
                }
            };

            // Specific order to match UI
            if (this.SelectedSyncDirection == null || this.SelectedSyncDirection.EnumValue != SynchDirectionUI.Import)
            {
                conflictResolutions.Add(new SyncConflictResolutionVM()
                {
                    EnumValue = TorroraResolutionOptions.UseDesktopItem,
                    DisplayName = Resources.Language.ConflictResolveOptionDevice
                });
            }

            if (this.SelectedSyncDirection == null || this.SelectedSyncDirection.EnumValue != SynchDirectionUI.Export)
            {
                conflictResolutions.Add(new SyncConflictResolutionVM()
                {
                    EnumValue = TorroraResolutionOptions.UsePhoneItem,
                    DisplayName = Resources.Language.ConflictResolveOptionDesktop
                });
            }

            if (this._synchSection.Configuration.Category == PiCategory.Calendar)
            {
                conflictResolutions.Add(new SyncConflictResolutionVM()
                {
                    EnumValue = TorroraResolutionOptions.NotifyUser,
                    DisplayName = Resources.Language.ConflictResolveOptionNotify
                });
            }
            // A new list replaces the old one, so an earlier selection no longer refers to one of
            // its items.
            this.SyncConflictResolutions = conflictResolutions;
            OnPropertyChanged("SyncConflictResolutions");
        }

        public SyncConflictResolutionVM SelectedConflictResolution
        {
            get
            {
                return _selectedConflictResolution;
            }

            // A null value only clears the field: the configuration is not touched and no
            // notification is raised. The direction setter relies on this when it searches for a
            // matching option and then tests for null. Any other value is offered to the
            // configuration and kept only if accepted. The notification is raised even on refusal,
            // so the binding shows the restored value.
            set
            {
                if (_selectedConflictResolution == value) return;

                // Choosing the default value
                if (value == null)
                {
                    _selectedConflictResolution = value;
                    return;
                }

                var previousValue = _selectedConflictResolution;
                if (!_synchConfiguration.TrySetConflictResolution(this._syncToken.AccessToken, value.EnumValue))
                {
                    _selectedConflictResolution = previousValue;
                }
                else
                {
                    _selectedConflictResolution = value;
                }

                LogService.Logger.InfoFormat("[User UI Activation][Configuration page]: User clicked on Synch conflict resolution to change selection from {0} to {1}", (previousValue != null ? previousValue.EnumValue.ToString() : ""), value.EnumValue);
                OnPropertyChanged("SelectedConflictResolution");
            }
        }

        public SyncPeriodOptionVM SelectedSyncPeriod
        {
            get
            {
                return _selectedSyncPeriod;
            }

            // Unlike the other setters, the period is written straight to the calendar
            // configuration without a TrySet call. This happens only for a calendar configuration
            // and a non-null value; a null value just clears the selection.
            set
            {
                var prevValue = _selectedSyncPeriod;
                if (_selectedSyncPeriod == value) return;

                _selectedSyncPeriod = value;
                OnPropertyChanged("SelectedSyncPeriod");
                LogService.Logger.InfoFormat("[User UI Activation][Configuration page]: User changed sync period from {0} to {1}",
                     prevValue == null ? "" : prevValue.DisplayName, 
                     value == null ? "" : value.DisplayName);

                if (_synchConfiguration is ICalendarConfiguration && value != null)
                {
                    (_synchConfiguration as ICalendarConfiguration).CalendarFilterType = value.FilterType;
                }
            }
        }

        /// <summary>
        /// Stays null when the configuration has no folder settings or building them throws; see
        /// the constructor.
        /// </summary>
        public SyncCategoryFolderConfigurationViewModel FolderSettings { get; private set; }

        public bool DialogResult
        {
            get;
            set;
        }

        public event EventHandler DialogComplete;
        
        /// <summary>
        /// Field order matters: _synchSection and _selectedSyncDirection must be set before
        /// RefreshConflictResolutions, which reads the category and filters by direction.
        /// Selections go into the backing fields rather than through the setters, so loading the
        /// stored values calls no TrySet method and logs no user action.
        /// </summary>
        public SyncCategoryConfigurationViewModel(ISyncEngineToken syncToken, SyncSectionViewModel syncSection, SynchEngine engine, SynchProfile profile, IDeviceViewModel deviceVM)
        {
            AutomationIDBase = syncSection.AutomationIDBase;
            _engine = engine;
            _profile = profile;
            _synchSection = syncSection;
            _deviceVM = deviceVM;
            _syncToken = syncToken;

            // Opens the editable configuration that SaveConfiguration later applies or
            // RevertChanges cancels.
            _synchConfiguration = _profile.BeginConfiguration(syncToken.AccessToken, syncSection.Configuration);

            SyncPeriodOptions = new List<SyncPeriodOptionVM>()
            {
                new SyncPeriodOptionVM()
                {
                    FilterType = CalendarFilterType.All,
                    DisplayName = Resources.Language.SyncPeriodOption_All
                },
                new SyncPeriodOptionVM()
                {
                    FilterType = CalendarFilterType.Year,
                    DisplayName = Resources.Language.SyncPeriodOption_1Year
                },
                new SyncPeriodOptionVM()
                {
                    FilterType = CalendarFilterType.HalfYear,
                    DisplayName = Resources.Language.SyncPeriodOption_6Months
                },
                 new SyncPeriodOptionVM()
                {
                    FilterType = CalendarFilterType.Month,
                    DisplayName = Resources.Language.SyncPeriodOption_30Days
                }
                
            };

            SyncDirections = new List<SyncDirectionVM>()
            {
                new SyncDirectionVM()
                {
                    EnumValue = SynchDirectionUI.TwoWay,
                    DisplayName = Resources.Language.SyncDirectionTwoWay
                },
                new SyncDirectionVM()
                {
                    EnumValue = SynchDirectionUI.Import,
                    DisplayName = Resources.Language.SyncDirectionImport
                },
                new SyncDirectionVM()
                {
                    EnumValue = SynchDirectionUI.Export,
                    DisplayName = Resources.Language.SyncDirectionExport
                }
            };

            this.Title = OrganizerModel.GetSyncConfigTitle(this._synchSection.Configuration.Category);

            // Maps the engine direction to its UI value; TrySetDirection performs the inverse
            // mapping. Any other direction throws NotImplementedException and construction fails.
            switch (syncSection.Configuration.Direction)
            {
                case SynchDirection.TwoWay:
                    _selectedSyncDirection = this.SyncDirections.FirstOrDefault(x => x.EnumValue == SynchDirectionUI.TwoWay);
                    break;
                case SynchDirection.OnlyImportFromIAnywhereToDevice:
                    _selectedSyncDirection = this.SyncDirections.FirstOrDefault(x => x.EnumValue == SynchDirectionUI.Import);
                    break;
                case SynchDirection.OnlyImportFromDeviceToIAnywhere:
                    _selectedSyncDirection = this.SyncDirections.FirstOrDefault(x => x.EnumValue == SynchDirectionUI.Export);
                    break;
                default:
                    throw new NotImplementedException();
            }

            RefreshConflictResolutions();
            // Read from the stored configuration. It is null if the stored resolution is not
            // offered for this direction and category, for example UsePhoneItem with an Export
            // direction.
            this._selectedConflictResolution = this.SyncConflictResolutions.FirstOrDefault(x => x.EnumValue == syncSection.Configuration.ConflictResolution);

            if (syncSection.Configuration is ICalendarConfiguration)
            {
                // Null if the stored filter type is not one of the four offered periods.
                this._selectedSyncPeriod = this.SyncPeriodOptions.FirstOrDefault(
                    x => x.FilterType == (syncSection.Configuration as ICalendarConfiguration).CalendarFilterType);
                ShowSyncPeriodOption = true;
            }
            else
            {
                ShowSyncPeriodOption = false;
            }

            // A failure here is logged and leaves FolderSettings null instead of aborting
            // construction.
            try
            {
                if (_synchConfiguration.SyncFolderSettings != null)
                {
                    FolderSettings = new SyncCategoryFolderConfigurationViewModel(_deviceVM, _synchConfiguration);
                }
            }
            catch (System.Exception e)
            {
                LogService.Logger.Error("Failed to load folder section", e);
            }
        }

        /// <summary>
        /// Translates the selected UI direction to the engine's direction and returns whether the
        /// configuration accepted it. A null selection returns false, which makes the setter
        /// restore the previous value.
        /// </summary>
        private bool TrySetDirection()
        {
            if (_selectedSyncDirection == null)
            {
                return false;
            }

            switch (this._selectedSyncDirection.EnumValue)
            {
                case SynchDirectionUI.TwoWay:
                    return _synchConfiguration.TrySetDirection(this._syncToken.AccessToken, SynchDirection.TwoWay);
                case SynchDirectionUI.Export:
                    return _synchConfiguration.TrySetDirection(this._syncToken.AccessToken, SynchDirection.OnlyImportFromDeviceToIAnywhere);
                case SynchDirectionUI.Import:
                    return _synchConfiguration.TrySetDirection(this._syncToken.AccessToken, SynchDirection.OnlyImportFromIAnywhereToDevice);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Applies the edits made through the setters by passing false to ApplyChangesToIAnywhere,
        /// and returns its result.
        /// </summary>
        internal bool SaveConfiguration()
        {
            return _synchConfiguration.ApplyChangesToIAnywhere(false);
        }

        /// <summary>
        /// Cancels the edits on the configuration opened in the constructor.
        /// </summary>
        internal void RevertChanges()
        {
            _synchConfiguration.CancelChanges();
        }
    }
}
