namespace CalneVio.Media.View.Music {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// <see cref="AllMusicView"/> interaction logic.
    /// </summary>
    public class AllMusicView : CollectionsView {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AllMusicView() {
        }

        /// <summary>
        /// On each <see cref="CheckBox"/> of a column header of a <see cref="GridViewColumn"/>, this handler will be attached to 
        /// its <see cref="UIElement.VisibilityProperty"/> and update the properties of <see cref="CheckBox"/> accordingly.
        /// </summary>
        /// <param name="sender">The <see cref="CheckBox"/> whose sytle is to be changed.</param>
        /// <param name="e">Not used. Set by the <see cref="UIElement.VisibilityProperty"/>.</param>
        protected override void OnColumnCheckboxVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            CheckBox columnHeaderCheckbox = sender as CheckBox;
            if (null != columnHeaderCheckbox) {
                // Unlike the base view, this view always disables the column header check boxes
                // whenever their visibility changes, so whole columns cannot be ticked from the
                // header.
                columnHeaderCheckbox.IsEnabled = false;
            }
        }
    }
}
