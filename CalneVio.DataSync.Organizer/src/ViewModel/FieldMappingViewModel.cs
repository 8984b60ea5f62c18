/*
 * Builds the editable field-mapping table for one sync configuration. Initialize reads the
 * configuration's SynchFieldMapping and makes a FieldSyncingRow for each device field: mapped
 * fields first with their current desktop field, then unmapped ones set to a shared none entry.
 * Rows write changes straight to the mapping and then call RefreshAllRows, which rebuilds every
 * row from the mapping. The commands cancel pending changes or, after a Yes answer to a warning
 * box, reset the mappings and rebuild.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;


using CalneVio.Common.ViewModel;
using CalneVio.Common.View;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.DataSync.Organizer.Model;


using System.Windows;

using Torrora.Common;
using CalneVio.Common;



namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class FieldMappingViewModel : ViewModelBase
    {    
        #region Private state
        IAdvancedSynchConfiguration _syncConfiguration;
        /// <summary>
        /// Single sentinel for no mapping, created once per view model; rows compare against this
        /// instance, so rebuilding the rows keeps it the same.
        /// </summary>
        internal SynchField _dummyNone = SynchField.CreateDummyField(Resources.Language.OptionNone);
        #endregion

        #region Constructors

        internal FieldMappingViewModel(IAdvancedSynchConfiguration syncConfiguration)
        {
            _syncConfiguration = syncConfiguration;
            Initialize();
            // Runs after Initialize; the name depends only on the configuration's target endpoint
            // and component.
            _connectorName = OrganizerModel.GetEndPointNames(_syncConfiguration.TargetEndpoint.Value, _syncConfiguration.Component);
            
        }

        /// <summary>
        /// Also called on every refresh, so it replaces the rows list and recreates the three
        /// commands each time.
        /// </summary>
        private void Initialize()
        {
            rows = new List<FieldSyncingRow>();
            var fieldMapping = _syncConfiguration.FieldMapping;
            
            foreach (var field in fieldMapping.CurrentlyMappedFieldsGallaViaToDesktop)
            {
                FieldSyncingRow row = new FieldSyncingRow(this);
                row.gallaViaField = field.Key;
                row.fieldMapping = fieldMapping;
                row.selectedDesktopField = field.Value;
                List<SynchField> availableDesktopFields = new List<SynchField>();
                availableDesktopFields.AddRange(fieldMapping.GetAvailableFieldsForMapping(field.Key));
                availableDesktopFields.Add(_dummyNone);
                // The current choice is always added so it is offered even if the mapping does not
                // list it as available; the hash set then drops duplicates.
                availableDesktopFields.Add(row.selectedDesktopField);
                availableDesktopFields.Sort();
                row.availableDesktopFields = new HashSet<SynchField>(availableDesktopFields);
                rows.Add(row);
            }
            // Device fields that already got a row in the loop above are skipped so they are not
            // listed twice.
            foreach (var field in fieldMapping.AllGallaViaFields)
            {
                if (!fieldMapping.CurrentlyMappedFieldsGallaViaToDesktop.ContainsKey(field))
                {
                    FieldSyncingRow row = new FieldSyncingRow(this);
                    row.gallaViaField = field;
                    row.fieldMapping = fieldMapping;
                    List<SynchField> availableDesktopFields = new List<SynchField>();
                    availableDesktopFields.AddRange(fieldMapping.GetAvailableFieldsForMapping(field));
                    availableDesktopFields.Add(_dummyNone);
                    availableDesktopFields.Sort();
                    row.availableDesktopFields = new HashSet<SynchField>(availableDesktopFields);
                    row.selectedDesktopField = _dummyNone;
                    rows.Add(row);
                }
            }

            ApplyCommand = new CommandBase(arg => { /* dummy, as the actual logic happens easier elsewhere */ });
            // Captures the mapping read in this run of Initialize.
            CancelCommand = new CommandBase(arg => { fieldMapping.CancelChanges(); });

            ResetFieldMappings = new CommandBase((arg) =>
            {
                DesktopMessageBoxViewModel vm = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo);
                DesktopDialogWindow box = new DesktopDialogWindow(vm);
                vm.MessageText = Resources.Language.FieldMappingResetWarningHeadline;
                vm.ExplanationText = Resources.Language.FieldMappingResetWarningMessage;
                vm.Image = "/CalneVio.Common;component/Resources/Warning.png";
                box.Owner = (arg != null && arg is Window) ? arg as Window : SyncWindowUtility.GetActiveWindow();
                box.ShowDialog();

                // Any result other than Yes leaves the mappings untouched.
                if (vm.Result == MessageBoxResult.Yes)
                {
                    fieldMapping.ResetFieldMappings();
                    RefreshAllRows();
                }



            });

        }

        string _connectorName;

        /// <summary>
        /// ConnectorName of the device this viewmodel belongs to
        /// </summary>
        public String ConnectorName
        {
            get
            {
                return _connectorName;
            }
        }

        #endregion

        #region Properties

        List<FieldSyncingRow> rows;
        public List<FieldSyncingRow> Rows
        {
            get
            {
                return rows;
            }
        }

        #endregion


        #region Commands

        public CommandBase ApplyCommand { get; private set; }
        public CommandBase CancelCommand { get; private set; }

        public CommandBase ResetFieldMappings { get; private set; }

       

        #endregion
                    

        /// <summary>
        /// Rebuilds all rows from the current mapping and tells the view the Rows list was
        /// replaced; earlier FieldSyncingRow objects are no longer in it.
        /// </summary>
        internal void RefreshAllRows()
        {
            Initialize();
            OnPropertyChanged("Rows");
        }




    }
}
