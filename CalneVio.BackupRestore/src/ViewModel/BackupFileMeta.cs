/*
 * Holds one backup file's name, type and date, read-only outside the class, plus a selection flag.
 * Setting the flag to true tells the restore options view model passed in at construction to
 * switch to this file by name.
 */
using System;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupFileMeta
    {
        private string _name;
        
        private string _type;
        
        private DateTime _date;
        
        private bool _isSelected;

        private RestoreOptionsViewModel _restoreOptionsViewModel;

        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }

        public string Type
        {
            get { return _type; }
            private set { _type = value; }
        }

        public DateTime Date
        {
            get { return _date; }
            private set { _date = value; }
        }

        public bool IsSelected
        {
            get { return _isSelected;}
            set
            {
                _isSelected = value; 
                // Only selecting calls SwitchFile; clearing the flag notifies nothing, and setting
                // true again repeats the call.
                if (_isSelected)
                {
                    _restoreOptionsViewModel.SwitchFile(Name);
                }
            }
        }

        /// <summary>
        /// If restoreOptionsViewModel is null, a later IsSelected = true throws
        /// NullReferenceException.
        /// </summary>
        public BackupFileMeta(RestoreOptionsViewModel restoreOptionsViewModel, string name, string type, DateTime date)
        {
            _restoreOptionsViewModel = restoreOptionsViewModel;
            Name = name;
            Type = type;
            Date = date;
        }
    }
}
