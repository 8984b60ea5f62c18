/*
 * Represents one page in a navigation flow: a pair of side and main content view models, plus the
 * flags and texts that NavigationFlowControlViewModel copies from the active page to enable back,
 * next, cancel and finish. Delegates supplied by the page can redirect navigation: the flow asks
 * HandleNavigateOnto when activating this page, and HandleNavigateForward or
 * HandleNavigateBackward when leaving it. SetAssociation hooks the page to a flow, so the page
 * raises OnNavigatedAway, OnNavigatedOnto and OnCancelled only while it is that flow's active
 * page. Every flag setter raises a property change, and the flow listens to these to recompute its
 * own state.
 */
using System;
using System.Runtime.CompilerServices;
using CalneVio.Common.ViewModel;
using Torrora.Common.Utilities.Events;

namespace CalneVio.Common.ViewModel
{
    public class NavigationContentViewModel : ViewModelBase
    {
        /// <summary>
        /// Returns the page that navigation should go to instead of the default one; a null result
        /// means no override.
        /// </summary>
        public delegate NavigationContentViewModel NavigationDelegate();

        public ViewModelBase SideContent
        {
            get;
            protected set;
        }

        public ViewModelBase MainContent
        {
            get;
            protected set;
        }

        /// <summary>
        /// Consulted each time the flow activates this page. A page returned here is activated
        /// instead, and that page's own onto handler is then asked too.
        /// </summary>
        private NavigationContentViewModel.NavigationDelegate _navigateOntoHandler;

        /// <summary>
        /// The flow looks the returned page up by reference. A page outside its list means no move
        /// happens, or the flow finishes when next-or-finish is used.
        /// </summary>
        private NavigationContentViewModel.NavigationDelegate _navigateForwardHandler;

        /// <summary>
        /// Protected, unlike the other two handlers, so derived pages can read or replace it
        /// directly.
        /// </summary>
        protected NavigationContentViewModel.NavigationDelegate NavigateBackwardHandler;

        /// <summary>
        /// New pages allow forward, manual forward and backward navigation; cancel and finish start
        /// false, while finish-enabled starts true.
        /// </summary>
        private bool _canNavigateForward = true;

        private bool _isManualForwardNavigationAllowed = true;

        private bool _canNavigateBackward = true;

        /// <summary>
        /// Public delegate fields, so assigning one replaces existing subscribers. They are raised
        /// by the handlers that SetAssociation adds to the flow.
        /// </summary>
        public System.EventHandler OnNavigatedAway;

        public System.EventHandler OnNavigatedOnto;

        public System.EventHandler OnCancelled;

        public NavigationContentViewModel(ViewModelBase sideContent, ViewModelBase mainContent)
        {
            this.SideContent = sideContent;
            this.MainContent = mainContent;
        }

        public void SetNavigateOntoHandler(NavigationContentViewModel.NavigationDelegate navigationDelegate)
        {
            this._navigateOntoHandler = navigationDelegate;
        }

        public void SetNavigateForwardHandler(NavigationContentViewModel.NavigationDelegate navigationDelegate)
        {
            this._navigateForwardHandler = navigationDelegate;
        }

        public void SetNavigateBackwardHandler(NavigationContentViewModel.NavigationDelegate navigationDelegate)
        {
            this.NavigateBackwardHandler = navigationDelegate;
        }

        /// <summary>
        /// The flow's CanNavigateNext needs both this flag and a reachable next index. The flow
        /// reads it on activation and again whenever this property changes.
        /// </summary>
        public bool CanNavigateForward
        {
            get
            {
                return this._canNavigateForward;
            }
            set
            {
                this._canNavigateForward = value;
                base.OnPropertyChanged("CanNavigateForward");
            }
        }

        /// <summary>
        /// Copied to the flow's IsManuallyNavigatingNextAllowed; it does not stop NavigateNext
        /// itself.
        /// </summary>
        public bool IsManualForwardNavigationAllowed
        {
            get
            {
                return this._isManualForwardNavigationAllowed;
            }
            set
            {
                this._isManualForwardNavigationAllowed = value;
                base.OnPropertyChanged("IsManualForwardNavigationAllowed");
            }
        }

        /// <summary>
        /// Null or empty makes the flow show its Language default instead; CancelText and
        /// FinishText work the same way.
        /// </summary>
        private string _nextText;

        public string NextText
        {
            get
            {
                return this._nextText;
            }
            set
            {
                this._nextText = value;
                base.OnPropertyChanged("NextText");
            }
        }
        
        public bool CanNavigateBackward
        {
            get
            {
                return this._canNavigateBackward;
            }
            set
            {
                this._canNavigateBackward = value;
                base.OnPropertyChanged("CanNavigateBackward");
            }
        }

        private bool _canCancel;

        public bool CanCancel
        {
            get
            {
                return this._canCancel;
            }
            set
            {
                this._canCancel = value;
                base.OnPropertyChanged("CanCancel");
            }
        }

        private string _cancelText;

        public string CancelText
        {
            get
            {
                return this._cancelText;
            }
            set
            {
                this._cancelText = value;
                base.OnPropertyChanged("CancelText");
            }
        }

        private bool _canFinish;

        /// <summary>
        /// The flow ignores this on the last page, which can always finish.
        /// </summary>
        public bool CanFinish
        {
            get
            {
                return this._canFinish;
            }
            set
            {
                this._canFinish = value;
                base.OnPropertyChanged("CanFinish");
            }
        }

        private bool _isFinishEnabled = true;

        public bool IsFinishEnabled
        {
            get
            {
                return this._isFinishEnabled;
            }
            set
            {
                this._isFinishEnabled = value;
                base.OnPropertyChanged("IsFinishEnabled");
            }
        }

        private string _finishText;

        public string FinishText
        {
            get
            {
                return this._finishText;
            }
            set
            {
                this._finishText = value;
                base.OnPropertyChanged("FinishText");
            }
        }

        private bool _canSkipForward;

        /// <summary>
        /// Makes the flow's forward search and NavigateFirst pass over this page. Changing it on
        /// any page, active or not, makes the flow recompute next and back availability.
        /// </summary>
        public bool ShouldSkipForward
        {
            get
            {
                return this._canSkipForward;
            }
            set
            {
                this._canSkipForward = value;
                base.OnPropertyChanged("ShouldSkipForward");
            }
        }

        private bool _canSkipBackward;
        
        /// <summary>
        /// Makes the backward search pass over this page. The exception is page 0, which is still
        /// reached when every earlier page skips.
        /// </summary>
        public bool ShouldSkipBackward
        {
            get
            {
                return this._canSkipBackward;
            }
            set
            {
                this._canSkipBackward = value;
                base.OnPropertyChanged("ShouldSkipBackward");
            }
        }

        /// <summary>
        /// Default pages are counted and show the counter. DontIncrement pages show it but add
        /// nothing, so they repeat the previous number. DontShow pages hide the counter and are not
        /// counted. Example: Default, DontIncrement, Default gives steps 1, 1, 2 of 2.
        /// </summary>
        public enum NumberingMode
        {
            Default,
            DontIncrement,
            DontShow,
        };

        /// <summary>
        /// Starts as Default, the first enum member, so pages are counted unless told otherwise.
        /// </summary>
        private NumberingMode _pageNumberingMode;

        public NumberingMode PageNumberingMode
        {
            get
            {
                return this._pageNumberingMode;
            }
            set
            {
                this._pageNumberingMode = value;
                base.OnPropertyChanged("PageNumberingMode");
            }
        }

        public bool IsCounted
        {
            get
            {
                return this._pageNumberingMode == NumberingMode.Default;
            }
        }

        /// <summary>
        /// Returns null when no handler is set, which the flow reads as no override; the same holds
        /// for the forward and backward variants below.
        /// </summary>
        internal NavigationContentViewModel HandleNavigateOnto()
        {
            if (this._navigateOntoHandler != null)
            {
                return this._navigateOntoHandler();
            }
            return null;
        }

        internal NavigationContentViewModel HandleNavigateForward()
        {
            if (this._navigateForwardHandler != null)
            {
                return this._navigateForwardHandler();
            }
            return null;
        }

        internal NavigationContentViewModel HandleNavigateBackward()
        {
            if (this.NavigateBackwardHandler != null)
            {
                return this.NavigateBackwardHandler();
            }
            return null;
        }

        /// <summary>
        /// Begin fires before the flow replaces ActiveContent, so a match there means this page is
        /// being left. End fires after the change, so a match means the page has just been entered.
        /// Each call adds another set of handlers, and the lambdas keep references to both the page
        /// and the flow.
        /// </summary>
        internal void SetAssociation(NavigationFlowControlViewModel flowControlViewModel)
        {
            flowControlViewModel.OnBeginActiveContentChanged += delegate(object sender, EventArgs args)
            {
                if (flowControlViewModel.ActiveContent == this)
                {
                    Eventer.Raise(this, this.OnNavigatedAway);
                }
            };

            flowControlViewModel.OnEndActiveContentChanged += delegate(object sender, EventArgs args)
            {
                if (flowControlViewModel.ActiveContent == this)
                {
                    Eventer.Raise(this, this.OnNavigatedOnto);
                }
            };

            flowControlViewModel.OnCancelled += delegate(object sender, EventArgs args)
            {
                if (flowControlViewModel.ActiveContent == this)
                {
                    Eventer.Raise(this, this.OnCancelled);
                }
            };
        }
    }
}
