/*
 * Wraps one DataTemplate in a dependency object so that a template can be stored as a value in the
 * type-keyed dictionary that TypeTemplateSelector searches.
 */
using System.Windows;

namespace CalneVio.Common.TemplateSelectors
{
    public sealed class DataTemplateContainer : DependencyObject
    {
        #region Public Static fields
        // Using a DependencyProperty as the backing store for Template.  This enables animation, styling, binding, etc...
        public static DependencyProperty TemplateProperty =
                                DependencyProperty.Register("Template",
                                                            typeof(DataTemplate),
                                                            typeof(DataTemplateContainer));
        #endregion

        #region Public properties
        public DataTemplate Template
        {
            get
            {
                return (DataTemplate)GetValue(TemplateProperty);
            }
            set
            {
                SetValue(TemplateProperty, value);
            }
        }
        #endregion
    }
}
