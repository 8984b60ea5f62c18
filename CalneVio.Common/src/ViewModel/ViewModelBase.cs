using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Torrora.Common.Utilities;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Base of the view models: property change notification, the dispose pattern of
    /// DisposableBase, the UI dispatcher and the view built for this view model.
    /// </summary>
    public abstract class ViewModelBase : DisposableBase, INotifyPropertyChanged
    {
        protected object _viewSource;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The application's UI dispatcher; null once the application is gone (shutdown).
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return Application.Current != null ? Application.Current.Dispatcher : null; }
        }

        /// <summary>
        /// The view shown for this view model.
        /// </summary>
        public virtual object ViewSource
        {
            get { return _viewSource; }
            set
            {
                _viewSource = value;
                OnPropertyChanged("ViewSource");
            }
        }

        public virtual string DisplayName { get; set; }

        /// <summary>Set while the content holds input that cannot be saved.</summary>
        public bool Invalid { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
