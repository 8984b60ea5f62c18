/*
 * Drives the dialog in which the user resolves sync conflicts one at a time. A ConflictsDescriptor
 * holds all the conflicts; the view model tracks one selected conflict, its field differences
 * wrapped as ConflictRowDescription rows, and its resolution options. The chosen option is stored
 * on each ConflictDescriptor itself, and turning the repeat flag on copies the current choice to
 * every conflict. ConflictStrings offers one command per conflict that calls SelectConflict, which
 * rebuilds the rows and options and raises the notifications the view binds to.
 */
using System.Collections.Generic;

using CalneVio.Common;
using CalneVio.Common.Extensions;
using CalneVio.Common.ViewModel;
using System;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.DataSync.Organizer.Model;

using System.Linq;
using System.Text;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class ConflictsDialogMainViewModel : ViewModelBase
    {
        #region private state
        /// <summary>
        /// Holds every conflict; its list must not be empty when the constructor runs.
        /// </summary>
        private ConflictsDescriptor _conflictsDescriptor;
        /// <summary>
        /// Conflict whose fields and options are on show; SelectedResolutionOption reads and writes
        /// through it.
        /// </summary>
        private ConflictDescriptor _selectedConflict;
        private List<TorroraResolutionOptions> _resolutionOptions;
        /// <summary>
        /// Backing flag; the RepeatResolution setter reads its old value to decide whether to copy
        /// options.
        /// </summary>
        private bool _repeatResolution;
        private List<ConflictRowDescription> _conflictingFields;
        #endregion

        #region Constructors

        /// <summary>
        /// First throws InvalidOperationException on an empty sequence, so at least one conflict is
        /// required.
        /// </summary>
        public ConflictsDialogMainViewModel(ConflictsDescriptor conflictsDescriptor)
        {
            _conflictsDescriptor = conflictsDescriptor;
            SelectConflict(_conflictsDescriptor.ConflictDescriptors.First());
            // Turning the flag on from off copies the first conflict's option into every conflict;
            // turning it off right after keeps those copies but stops later choices from
            // spreading.
            RepeatResolution = true;    // We want the radio buttons that exist to appear pressed
            RepeatResolution = false;   
            // Rebuilds the rows for the first conflict; a failure while converting is logged at
            // debug level and keeps the rows added before it.
            _conflictingFields = new List<ConflictRowDescription>();
            try
            {
                foreach (var row in _selectedConflict.ConflictingFields)
                {
                    _conflictingFields.Add(new ConflictRowDescription(row));
                }
            }
            catch (System.Exception exception)
            {
                LogService.Logger.Debug(exception);
            }            
        }

        #endregion

        #region Properties

        #region public properties                      
        /// <summary>
        /// A new list is built on every read, one command per conflict labelled with its display
        /// name. Each lambda captures its own conflict through tempConflict, so running a command
        /// logs the change from the current conflict and selects that one.
        /// </summary>
        public ICollection<CommandViewModel> ConflictStrings
        {
            get
            {
                ICollection<CommandViewModel> conflictStrings = new List<CommandViewModel>();
                foreach (ConflictDescriptor conflictDescriptor in _conflictsDescriptor.ConflictDescriptors)
                {
                    String conflictDisplayName = conflictDescriptor.DisplayName;
                    ConflictDescriptor tempConflict = conflictDescriptor;
                    conflictStrings.Add(new CommandViewModel(conflictDisplayName, new CommandBase(
                      p =>
                      {
                          LogService.Logger.InfoFormat("[User UI Activation][Conflicts Dialog]:User is changing Conflict selection from {0} to {1}", _selectedConflict.DisplayName, tempConflict.DisplayName);
                          SelectConflict(tempConflict);
                      }
                      )));
                }
                return conflictStrings;
            }
        }

        
        /// <summary>
        /// Changing selected conflict
        /// </summary>
        public void SelectConflict(ConflictDescriptor selectedConflict)
        {
            // Order matters: the rows are rebuilt and announced before the options, and the check
            // below reads SelectedResolutionOption from the newly selected conflict.
            _selectedConflict = selectedConflict;

            _conflictingFields = new List<ConflictRowDescription>();
            try
            {
                foreach (var row in _selectedConflict.ConflictingFields)
                {
                    _conflictingFields.Add(new ConflictRowDescription(row));
                }
            }
            catch (System.Exception exception)
            {
                LogService.Logger.Debug(exception);
            }

            OnPropertyChanged("ConflictingFields");            

            // The options are copied into a new list, so later changes to this list do not reach
            // the conflict.
            _resolutionOptions = new List<TorroraResolutionOptions>(_selectedConflict.GetResolutionOptions());

            if (!_resolutionOptions.Contains(SelectedResolutionOption))  // If you are switching the selection explicitly, you may have to choose a new option at the time you make the selection
            {
                // With no options at all, the conflict's own setting is left as it was and only an
                // error with the conflict's text is logged.
                if (_resolutionOptions.Count == 0)
                {
                    var msg = new StringBuilder("There were no resolution options provided for this conflict.");
                    msg.AppendLine();
                    msg.AppendLine(_selectedConflict.ToString());
                    LogService.Logger.Error(msg.ToString());
                }
                else
                {
                    // Set on this conflict only, so repeat mode does not copy the fallback to all.
                    _selectedConflict.SelectedOrDefaultResolutionOption = _resolutionOptions.First();
                    OnPropertyChanged("ResolutionOptions");
                }
            }
            // Raised in every case so the view reloads the options, the selected option and the
            // category icon for the new conflict.
            OnPropertyChanged("ResolutionOptions");
            OnPropertyChanged("SelectedResolutionOption");
            OnPropertyChanged("PiCategoryForSelectedConflict");
        }

        public List<ConflictRowDescription> ConflictingFields
        {
            get
            {
                return _conflictingFields;
            }
        }

        public List<TorroraResolutionOptions> ResolutionOptions
        {
            get
            {
                return _resolutionOptions;
            }
        }
        
        /// <summary>
        /// Reads and writes the selected conflict's own option, so each conflict keeps its choice
        /// when the user moves between them.
        /// </summary>
        public TorroraResolutionOptions SelectedResolutionOption
        {
            get
            {
                return _selectedConflict.SelectedOrDefaultResolutionOption;
            }

            set   
            {
                // Logged before the assignment, so the first name is the old option and the second
                // the new one.
                LogService.Logger.InfoFormat("[User UI Activation][Conflicts Dialog]:User is changing conflict resolution option from {0} to {1}", Enum.GetName(typeof(TorroraResolutionOptions), SelectedResolutionOption), Enum.GetName(typeof(TorroraResolutionOptions), value));
                _selectedConflict.SelectedOrDefaultResolutionOption = value;
                if (_repeatResolution)  // User changes to perform for all remaining conflicting items.
                {
                    // The setter only copies on a change from off to on, so the flag is cleared
                    // first to copy the new choice to every conflict.
                    _repeatResolution = false;
                    RepeatResolution = true;   // Repeat its handling
                }
            }
        }

        /// <summary>
        /// Copying happens only on a change from off to on; setting true while already on, or
        /// setting false, copies nothing and undoes no earlier copies. Example: with three
        /// conflicts set to A, B and C and the second one selected, switching on sets all three to
        /// B.
        /// </summary>
        public bool RepeatResolution
        {
            get
            {
                return _repeatResolution ;
            }
            
            set
            {
                LogService.Logger.InfoFormat("[User UI Activation][Conflicts Dialog]:User is changing repeat resolution from {0} to {1}", _repeatResolution, value);
                if (!_repeatResolution)  // No one here repeated resolution resolution, and now somebody does...This is the moment to ugpdate all the other
                {
                    if (value) // We are doing repeat resolution
                    {
                        foreach (ConflictDescriptor conflictDescriptor in _conflictsDescriptor.ConflictDescriptors)
                        {
                            conflictDescriptor.SelectedOrDefaultResolutionOption = SelectedResolutionOption;
                        }
                    }
                }
                _repeatResolution = value;

            }
        }

        /// <summary>
        /// True for two or more conflicts; with a single conflict there is nothing to repeat to.
        /// </summary>
        public bool RepeatResolutionNecessary
        {
            get
            {
                return (_conflictsDescriptor.ConflictDescriptors.Count > 1);    // If there a more than one conflict, repeat resolution is necessary
            }
        }

        /// <summary>
        /// Category of the selected conflict, announced again on each selection change.
        /// </summary>
        public PiCategory PiCategoryForSelectedConflict
        {
            get
            {
                return _selectedConflict.AssociatedPiCategory;
            }
        }
        #endregion

        #endregion

        #region Additional classes
        /// <summary>
        /// Display wrapper over one conflicting field: the name and both values are copied at
        /// construction, and a details command opens a window with this row as its data context.
        /// </summary>
        public class ConflictRowDescription : ViewModelBase
        {
            #region Constructors
            public ConflictRowDescription(ConflictDescriptor.ConflictRowDescription source)
            {
                originalRow = source;
                _fieldName = source.FieldName;
                _fieldValueDesktop = source.FieldValueDesktop;
                _fieldValueDevice = source.FieldValueDevice;

                // The title comes from a localized format string with the field name inserted.
                _title = string.Format(Organizer.Resources.Language.ConflictedFieldsDetailedTitle, _fieldName);

                DisplayDetails = new CommandBase(p => { OnDetailsRequested(p); });

            }
            #endregion

            #region private state

            /// <summary>
            /// Kept so ToString can defer to the source row.
            /// </summary>
            private ConflictDescriptor.ConflictRowDescription originalRow;
            #endregion

            #region Properties


            private string _fieldName;

            public string FieldName
            {
                get { return _fieldName; }
            }


            private string _fieldValueDevice;

            public string FieldValueDevice
            {
                get { return _fieldValueDevice; }
            }


            string _fieldValueDesktop;

            public string FieldValueDesktop
            {
                get { return _fieldValueDesktop; }
            }

            public CommandBase DisplayDetails { get; private set; } 

            private string _title;

            public string Title
            {
                get { return _title; }
            }
            #endregion

            #region public methods
            public override string ToString()
            {
                return originalRow.ToString();
            }

            /// <summary>
            /// The sender becomes the owner when it is a Window; otherwise the active window is
            /// used.
            /// </summary>
            public void OnDetailsRequested(object sender)
            {
                var view = new Organizer.View.ConflictedFieldsDetailsView();
                view.DataContext = this;
                System.Windows.Window owner = (sender != null && sender is System.Windows.Window) ? sender as System.Windows.Window : SyncWindowUtility.GetActiveWindow();

                view.ShowModalWindow(owner);
            }
            #endregion
        }
        #endregion
    }
}
