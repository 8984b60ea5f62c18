/*
 * Abstract base view model for a layout with top-left, top-main, left, footer and application
 * content regions. The constructor builds its ApplicationWireframeContentView on the dispatcher
 * thread. Each region property raises a change notification when set, and only subclasses may set
 * it; IsDialogActive can be set anywhere in the assembly. The activation hooks are empty virtuals
 * for subclasses to fill in.
 */
using System;
using System.Threading;
using Torrora.Common.Utilities;
using CalneVio.Common.Logger;
using CalneVio.Common.View;

namespace CalneVio.Common.ViewModel
{
    public abstract class ApplicationWireframeContentViewModel : ViewModelBase
    {
        private bool _isDialogActive;
        private ViewModelBase _topLeftContent;
        private ViewModelBase _topMainContent;
        private ViewModelBase _leftContent;
        private ViewModelBase _footerContent;
        private ApplicationContentViewModel _applicationContent;
        private ApplicationContentViewModel _applicationContentControlHack;

        protected ApplicationWireframeContentViewModel()
        {
            // With no dispatcher the constructor returns early and ViewSource stays unset.
            if ( Dispatcher == null ) // dispatcher can be null when the whole application is being shutdown
            {
                LogService.Logger.Debug( "Ignore ViewSource creation on application shutdown" );
                return;
            }
            // The view is created on the dispatcher's thread: directly when already there,
            // otherwise through a synchronous Invoke, so ViewSource is set when this constructor
            // returns. The view receives this before any derived constructor has run.
            if (Thread.CurrentThread == Dispatcher.Thread)
            {
                ViewSource = new ApplicationWireframeContentView(this);
            }
            else
            {
                Dispatcher.Invoke(new Action(() => ViewSource = new ApplicationWireframeContentView(this)));
            }
        }

        public bool IsDialogActive
        {
            get { return _isDialogActive; }
            internal set
            {
                _isDialogActive = value;
                // Property names are string literals here and below, so renaming a property means
                // updating its string too.
                OnPropertyChanged( "IsDialogActive" );
            }
        }

        public ViewModelBase TopLeftContent
        {
            get { return _topLeftContent; }
            protected set
            {
                _topLeftContent = value;
                OnPropertyChanged( "TopLeftContent" );
            }
        }

        public ViewModelBase TopMainContent
        {
            get { return _topMainContent; }
            protected set
            {
                _topMainContent = value;
                OnPropertyChanged( "TopMainContent" );
            }
        }

        public ViewModelBase LeftContent
        {
            get { return _leftContent; }
            protected set
            {
                _leftContent = value;
                OnPropertyChanged( "LeftContent" );
            }
        }

        public ViewModelBase FooterContent
        {
            get { return _footerContent; }
            protected set
            {
                _footerContent = value;
                OnPropertyChanged( "FooterContent" );
            }
        }

        public ApplicationContentViewModel ApplicationContent
        {
            get { return _applicationContent; }
            protected set
            {
                _applicationContent = value;
                OnPropertyChanged( "ApplicationContent" );
            }
        }

        /// <summary>
        /// Same pattern as ApplicationContent, with its own field and its own notification.
        /// </summary>
        public ApplicationContentViewModel ApplicationContentControlHack
        {
            get { return _applicationContentControlHack; }
            protected set
            {
                _applicationContentControlHack = value;
                OnPropertyChanged("ApplicationContentControlHack");
            }
        }

        /// <summary>
        /// Empty by default; subclasses override these four hooks as they need.
        /// </summary>
        public virtual void ActivateContents()
        {
            
        }

        public virtual void NotifyContentsActivated()
        {
            
        }

        public virtual void DeactivateContents()
        {
            
        }

        public virtual void NotifyContentsDeactivated()
        {

        }

        /// <summary>
        /// Defaults to false, can only be set by subclasses, and raises no change notification.
        /// </summary>
        public bool CanDeactivateContent { get; protected set; }
    }
}
