using System.Collections.ObjectModel;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A view model for a single result summary. Each result contains a one-line
    /// summary which may be displayed in a list. The description provides an optional
    /// summary that may be linked to in the event the user requests more details.
    /// Details are an optional detailed view of the failure or results (provided they
    /// exist).
    /// </summary>
    public class TaskResultViewModel : ViewModelBase
    {
        #region Fields

        private bool _isDataContained;

        #endregion

        #region Constructor

        /// <summary>
        /// Empty summaries are skipped, so this instance starts with no details and IsDataContained
        /// false.
        /// </summary>
        public TaskResultViewModel()
            : this(string.Empty, string.Empty, null)
        {
        }

        public TaskResultViewModel(string summary, string explanation, object content)
        {
            Details = new ObservableCollection<TaskResultDetail>();
            AddDetail(summary, explanation, content);
        }

        #endregion

        #region Properties

        public bool IsDataContained
        {
            get
            {
                return _isDataContained;
            }

            set
            {
                _isDataContained = value;
                OnPropertyChanged("IsDataContained");
            }
        }

        public ObservableCollection<TaskResultDetail> Details
        {
            get; 
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// A null or empty summary adds nothing and leaves IsDataContained as it was.
        /// </summary>
        public void AddDetail(string summary, string explanation, object content)
        {
            if (!string.IsNullOrEmpty(summary))
            {
                var detail = new TaskResultDetail(summary, explanation, content);
                Details.Add(detail);
                // Only ever set to true here; nothing in this class sets it back to false.
                IsDataContained = true;
            }
        }

        public void AddDetail(string summary)
        {
            AddDetail(summary, null, null);
        }

        #endregion
    }
}
