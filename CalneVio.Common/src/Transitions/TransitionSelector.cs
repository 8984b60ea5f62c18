/*
 * A markup extension that supplies itself as the transition selector when used as a value in
 * markup, and creates a new transition of the configured type on every request.
 */
using System;
using System.Windows.Markup;

namespace CalneVio.Common.Transitions
{
    public sealed class TransitionSelector : MarkupExtension, ITransitionSelector
    {
        #region Public properties
        /// <summary>
        /// Gets or sets the type of the transition.
        /// </summary>
        /// <value>The type of the transition.</value>
        public Type TransitionType { get; set; }
        #endregion

        #region Public methods
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        #endregion

        #region ITransitionSelector Members
        public ITransition SelectTransition(object oldContent, object newContent)
        {
            // Both content arguments are ignored. Null is returned when no type is set, when the
            // type cannot be created through a public parameterless constructor (the exception is
            // swallowed), or when it does not implement ITransition.
            if (TransitionType == null)
            {
                return null;
            }

            ITransition transition = null;
            try
            {
                transition = Activator.CreateInstance(TransitionType) as ITransition;
            }
            catch
            {
            }
            return transition;
        }
        #endregion
    }
}
