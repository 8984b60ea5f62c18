/*
 * Describes one tab of the options dialog as a display name, its content and an id, with
 * visibility decided by a function. The shorter constructors fill in an unspecified id and an
 * always-true function.
 */
using System;

namespace CalneVio.Common.ViewModel
{
    public class PropertySheetViewModel : ViewModelBase
    {
        private readonly Func<bool> _isVisibleFunc;

        public PropertySheetViewModel(string displayName, object content) 
            : this (displayName, content, PropertySheetId.Unspecified)
        {
        }

        public PropertySheetViewModel(string displayName, object content, PropertySheetId propertySheetId)
            : this (displayName, content, propertySheetId, () => true)
        {
        }

        public PropertySheetViewModel(string displayName, object content, PropertySheetId propertySheetId, Func<bool> isVisibleFunc)
        {
            this.DisplayName = displayName;
            this.Content = content;
            this.Id = propertySheetId;
            this._isVisibleFunc = isVisibleFunc;
        }

        public object Content { get; private set; }

        public PropertySheetId Id { get; private set; }

        public bool IsVisible
        {
            // Calls the function on every read, so the result is never cached and no change
            // notification is raised.
            get { return this._isVisibleFunc.Invoke(); }
        }
    }
}
