/*
 * Exposes a Run's text as a separately registered dependency property so that it can be bound.
 * Whenever that property changes, the callback copies the new value into the base Run.Text.
 */
namespace CalneVio.Common.Controls
{
    using System.Windows;
    using System.Windows.Documents;

    /// <summary>
    /// Subclasses System.Windows.Document.Run in order to bind the Text property.
    /// </summary>
    public class BindableRun : Run
    {
        #region Constants

        private const string TextPropertyName = "Text";

        #endregion Constants

        #region Public instance properties
        
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #endregion Public instance properties

        #region Public static fields

        public static readonly DependencyProperty TextProperty =
                 DependencyProperty.Register(TextPropertyName, typeof(string), typeof(BindableRun),
                 new PropertyMetadata(OnTextChanged));

        #endregion Public static fields

        #region Private static methods

        /// <summary>
        /// The cast to Run makes the assignment target the base Text rather than this class's
        /// hiding property. A null NewValue is passed through as null.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Run)d).Text = (string)e.NewValue;
        }

        #endregion Private static methods
    }
}
