/*
 * Chooses a DataTemplate for a data item from the item's runtime type. Templates come from a
 * dictionary that maps types to DataTemplateContainer objects and is filled through Content.
 * SelectTemplate returns the template of the first entry whose key type fits the item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace CalneVio.Common.TemplateSelectors
{
    /// <summary>
    /// Naming Content as the content property lets the dictionary entries be written directly
    /// inside the selector's markup element.
    /// </summary>
    [ContentProperty("Content")]
    public sealed class TypeTemplateSelector : DataTemplateSelector
    {
        #region Private fields
        private Dictionary<Type, DataTemplateContainer> _content = new Dictionary<Type, DataTemplateContainer>();
        #endregion

        #region Public properties
        public IDictionary Content
        {
            get
            {
                return _content;
            }
            set { }
        }
        #endregion

        #region Public methods
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return null;
            }

            var type = item.GetType();

            // A key matches the item's exact type, any of its base classes or any interface it
            // implements, so when several keys match, the one reached first in dictionary
            // enumeration wins; a null item or no match gives null.
            foreach (var key in _content.Keys)
            {
                if (key == type || key.IsAssignableFrom(type))
                {
                    return _content[key].Template;
                }
            }

            return null;
        }
        #endregion
    }
}
