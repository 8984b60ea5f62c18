/*
 * A CheckBox whose user toggling, unless CanUserTransitionToNullState is true, moves only between
 * checked and unchecked, even when IsThreeState is set. So the indeterminate state can then be
 * reached only by setting IsChecked in code.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalneVio.Media.Controls
{
    public class CheckBoxEx : CheckBox
    {
        #region Public Properties

        public bool CanUserTransitionToNullState
        {
            get { return (bool)GetValue(CanUserTransitionToNullStateProperty); }
            set { SetValue(CanUserTransitionToNullStateProperty, value); }
        }

        #endregion

        #region Public Static Fields

        /// <summary>
        /// Defaults to false, so the two-state toggling applies unless the property is set.
        /// </summary>
        public static readonly DependencyProperty CanUserTransitionToNullStateProperty =
            DependencyProperty.Register("CanUserTransitionToNullStateProperty", typeof(bool), typeof(CheckBoxEx), new UIPropertyMetadata(false));
        #endregion

        #region Protected Methods

        protected override void OnToggle()
        {
            if (!CanUserTransitionToNullState)
            {
                var value = IsChecked;
                // Traced through: null becomes true, true becomes false and false becomes true. So
                // an indeterminate box turns checked on a click.
                IsChecked = !value.GetValueOrDefault() || value == null;
            }
            else
            {
                base.OnToggle();
            }
        }

        #endregion
    }
}
