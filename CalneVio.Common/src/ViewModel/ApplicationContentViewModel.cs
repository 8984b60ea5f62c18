using System;
using System.Collections;
using Torrora.Common.Utilities.Events;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Content shown in the main window's application area. The main window marks it active or
    /// inactive as the user navigates to and from it.
    /// </summary>
    public abstract class ApplicationContentViewModel : ViewModelBase
    {
        public enum LayoutStyleType
        {
            Standard,
            FullScreen
        }

        // Protected: the media feature module's view models clear it directly (CalneVio.Media).
        protected IEnumerable _statusBarContent;
        private bool _isContentActive;
        private bool _isContentEnabled;

        protected ApplicationContentViewModel()
        {
        }

        protected ApplicationContentViewModel(int deviceOrdinal)
        {
            DeviceOrdinal = deviceOrdinal;
        }

        public event EventHandler ApplicationContentActivated;

        public event EventHandler ApplicationContentDeactivated;

        /// <summary>The ordinal of the device this content belongs to.</summary>
        public int DeviceOrdinal { get; private set; }

        public virtual LayoutStyleType LayoutStyle
        {
            get { return LayoutStyleType.Standard; }
        }

        /// <summary>
        /// Whether the content takes input (the media feature module turns it off while a service loads, CalneVio.Media).
        /// </summary>
        public bool IsContentEnabled
        {
            get { return _isContentEnabled; }
            set
            {
                _isContentEnabled = value;
                OnPropertyChanged("IsContentEnabled");
            }
        }

        /// <summary>Items shown in the status bar while this content is shown.</summary>
        public IEnumerable StatusBarContent
        {
            get { return _statusBarContent; }
            set
            {
                _statusBarContent = value;
                OnPropertyChanged("StatusBarContent");
            }
        }

        public bool IsContentActive
        {
            get { return _isContentActive; }
            set
            {
                _isContentActive = value;
                OnPropertyChanged("IsContentActive");
            }
        }

        public void RaiseApplicationContentActivated()
        {
            Eventer.Raise(this, ApplicationContentActivated);
        }

        public void RaiseApplicationContentDeactivated()
        {
            Eventer.Raise(this, ApplicationContentDeactivated);
        }
    }
}
