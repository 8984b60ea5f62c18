/*
 * One row of the field-mapping table, pairing a device field with the chosen desktop field. Its
 * setters write to the shared SynchFieldMapping first and then ask the parent to rebuild every
 * row, so the view reloads from the mapping. The parent's none sentinel marks an unmapped field,
 * and both Selected and SelectedDesktopField test against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Common.ViewModel;


namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class FieldSyncingRow : ViewModelBase
    {
        #region private state

        internal SynchFieldMapping fieldMapping;

        internal SynchField gallaViaField;
        internal SynchField selectedDesktopField;

        /// <summary>
        /// Choices for the drop-down, filled by the parent with the none entry and the current
        /// field.
        /// </summary>
        internal HashSet<SynchField> availableDesktopFields;

        private FieldMappingViewModel _parent;

        #endregion

        #region Constructors

        public FieldSyncingRow(FieldMappingViewModel parent)
        {
            _parent = parent;
        }

        #endregion

        #region Properties

         /// <summary>
         /// Reference comparison with the parent's sentinel; it works because the parent reuses the
         /// same none instance across rebuilds.
         /// </summary>
         public bool Selected
         {
             get
             {
                 return _parent._dummyNone != selectedDesktopField;
             }
             set
             {
                 // Turning off goes through SelectedDesktopField with the none entry, which
                 // removes the mapping.
                 if (value == false)
                 {
                     if (SelectedDesktopField != _parent._dummyNone)
                     {
                         SelectedDesktopField = _parent._dummyNone;
                     }
                 }
                 else
                 {
                     // Turning on writes only when a real desktop field is already chosen; with
                     // none chosen nothing is mapped and the row only refreshes.
                     if (_parent._dummyNone != selectedDesktopField)
                     {
                         fieldMapping.AddOrUpdateMapping(gallaViaField, SelectedDesktopField);
                     }
                 }
                _parent.RefreshAllRows();
                OnPropertyChanged("SelectedDesktopField");
                OnPropertyChanged("Selected");
                
                
             }
         }


        
         public bool IsPrimary
         {
             get
             {
                 return gallaViaField.IsPrimary || selectedDesktopField.IsPrimary;
             }
         }

        public string DeviceField
        {
            get
            {
                return gallaViaField.Name;
            }
        }

        public HashSet<SynchField> DesktopFields
        {
            get
            {
                return availableDesktopFields;
            }
        }

        /// <summary>
        /// User selects a desktop field from the drop down list
        /// </summary>
        public SynchField SelectedDesktopField
        {
            get
            {
                return selectedDesktopField;
            }
            // The stored field changes only when the mapping accepts the change; either way the
            // parent rebuilds all rows. Choosing none removes the mapping, and Selected = false
            // then finds the field already none, so it only refreshes and notifies again.
            set
            {
                if (value.Equals(_parent._dummyNone))
                {
                    if (fieldMapping.RemoveMapping(gallaViaField))
                    {
                        selectedDesktopField = value;
                        Selected = false;
                    }
                }
                else
                {
                    if (fieldMapping.AddOrUpdateMapping(gallaViaField, value))
                    {
                        selectedDesktopField = value;
                    }
                }
                _parent.RefreshAllRows();
                OnPropertyChanged("SelectedDesktopField");
                OnPropertyChanged("Selected");
            }
        }

        /// <summary>
        /// An unmapped row shows the field-bound note first; a mapped primary row shows the
        /// mandatory note, and other rows show nothing.
        /// </summary>
        public string FieldDescriptionText
        {
            get
            {
                if (!Selected) return Resources.Language.FieldMappingIsFieldBound;
                if (IsPrimary) return Resources.Language.MandatoryFieldMapping;
                else return string.Empty;
            }
        }

        public string SyncIsOff
        {
            get
            {
                if (Selected)
                    return string.Empty;
                else
                    return Resources.Language.SyncIsOff;
            }
        }

        
        /// <summary>
        /// Taken from the device field's Id.
        /// </summary>
        public string AutomationId
        {
            get
            {
                return gallaViaField.Id;
            }
        }
        #endregion


    }
}
