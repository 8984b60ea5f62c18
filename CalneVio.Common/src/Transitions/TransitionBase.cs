/*
 * Base class for transitions. It supplies a CanTransition that accepts every content pair, an
 * empty Transition, and a TransitionCompleted event that subclasses fire through
 * RaiseTransitionCompleted when their animation ends.
 */
using CalneVio.Common.Adorners;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace CalneVio.Common.Transitions
{
    /// <summary>
    /// Transition base class.
    /// </summary>
    public abstract class TransitionBase : ITransition
    {
        #region Private fields
        /// <summary>
        /// Backing delegate for the event, kept private so that only RaiseTransitionCompleted can
        /// invoke it.
        /// </summary>
        private Action _transitionCompleted;
        #endregion

        #region Public events
        public event Action TransitionCompleted
        {
            add { _transitionCompleted += value; }
            remove { _transitionCompleted -= value; }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets the duration of the transition.
        /// </summary>
        public Duration Duration { get; protected set; }
        #endregion

        #region Public methods
        public virtual bool CanTransition(object oldContent, object newContent)
        {
            return true;
        }

        /// <summary>
        /// The base version does nothing and never raises completion, so an override must call
        /// RaiseTransitionCompleted itself, as FadeTransition does, before listeners learn the
        /// transition ended.
        /// </summary>
        public virtual void Transition(ContentAdorner adorner, object oldContent, object newContent)
        {
        }
        #endregion

        #region Protected methods
        protected void RaiseTransitionCompleted()
        {
            // With no subscribers the delegate is null, so the call is skipped.
            if (_transitionCompleted != null)
            {
                _transitionCompleted();
            }
        }
        #endregion
    }
}
