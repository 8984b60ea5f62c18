/*
 * Exposes the engine's conflict handling and confirmation options as lists, with a selected index
 * for each, for the view to bind. Setting an index writes the chosen enum value straight into the
 * SynchEngine, so the engine holds the pending choice at once. Accept then persists it with
 * WriteOrganizerOptions, while Cancel calls ReLoadConfiguration on the engine.
 */
using System.Collections.Generic;
using System.Linq;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    internal class SyncOptionsViewModel : ViewModelBase
    {
        private List<ConflictHandlingOption> conflictHandlingOptions;
        private List<ConfirmationOption> confirmationOptions;
        /// <summary>
        /// Seeded from the engine in the constructor; after that it changes only through the index
        /// setters.
        /// </summary>
        private ConflictHandlingOption chosenConflictHandlingOption;
        private ConfirmationOption chosenConfirmationOption;

        private readonly SynchEngine _engine;
        public CommandBase SyncOptionsAccept { get; private set; }
        public CommandBase SyncOptionsCancel { get; private set; }

        public SyncOptionsViewModel(SynchEngine engine)
        {
            _engine = engine;
            SyncOptionsAccept = new CommandBase(p => OnWriteOrganizerOptions(p));
            SyncOptionsCancel = new CommandBase(p => OnCancelOrganizerOptionChanges(p));

            // The lists hold each enum value once (an alias adds no entry), in declaration order, so the index bound by the view
            // is the position in GetValues, not the enum's numeric value.
            conflictHandlingOptions = new List<ConflictHandlingOption>();
            foreach(ConflictHandlingOption option in System.Enum.GetValues(typeof(ConflictHandlingOption)).Cast<ConflictHandlingOption>().Distinct())
            {
                conflictHandlingOptions.Add(option);
            }

            confirmationOptions = new List<ConfirmationOption>();
            foreach(ConfirmationOption option in System.Enum.GetValues(typeof(ConfirmationOption)).Cast<ConfirmationOption>().Distinct())
            {
                confirmationOptions.Add(option);
            }

            this.chosenConflictHandlingOption = engine.ConflictHandlingOption;
            this.chosenConfirmationOption = engine.ConfirmationOption;

        }

        public List<ConflictHandlingOption> ConflictHandlingOptions
        {
            get
            {
                return this.conflictHandlingOptions;
            }
        }

        public int ChosenConflictHandlingOption
        {
            get
            {
                // Returns the list position of the held value, so the third declared option gives
                // 2; a value that is not a declared member gives -1.
                return conflictHandlingOptions.IndexOf(this.chosenConflictHandlingOption);
            }
            set
            {
                // The index must lie within the list; any other value, such as -1 from an empty
                // selection, makes the indexer throw before the engine is touched.
                this.chosenConflictHandlingOption = conflictHandlingOptions[value];
                _engine.ConflictHandlingOption = this.chosenConflictHandlingOption;
                OnPropertyChanged("ChosenConflictHandlingOption");
            }
        }

        public List<ConfirmationOption> ConfirmationOptions
        {
            get
            {
                return this.confirmationOptions;
            }
        }

        public int ChosenConfirmationOption
        {
            get
            {
                return confirmationOptions.IndexOf(chosenConfirmationOption);
            }
            set
            {
                this.chosenConfirmationOption = confirmationOptions[value];
                // As with the conflict option, the engine is updated on every change, not only on
                // Accept.
                _engine.ConfirmationOption = this.chosenConfirmationOption;
                OnPropertyChanged("ChosenConfirmationOption");
            }
        }

        public void OnWriteOrganizerOptions(object parameter)
        {
            _engine.WriteOrganizerOptions();
        }

        public void OnCancelOrganizerOptionChanges(object parameter)
        {
            // Passes false to ReLoadConfiguration; the chosen fields held here are not re-read
            // from the engine afterwards.
            _engine.ReLoadConfiguration(false);
        }

    }
}
