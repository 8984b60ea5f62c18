namespace CalneVio.Media.View.Music {
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Presentation.Events;
    using Microsoft.Practices.Unity;
    using CalneVio.Media.Model;
    using CalneVio.Media.View.Music;
    using CalneVio.Media.ViewModel.Music;

    /// <summary>
    /// Base class for handling music library.
    /// </summary>
    public abstract class MusicItemListViewBase : MediaViewBase {
        /// <summary>
        /// Filters property
        /// </summary>
        protected const string FiltersProperty = "Filters";        

        /// <summary>
        /// Update selection
        /// </summary>
        /// <param name="musicItemViewModel">music item view model to update</param>
        protected abstract void UpdateSelection(IMusicViewModel musicItemViewModel);
        
        /// <summary>
        /// Data context property changed.
        /// </summary>
        /// <param name="sender">sender obj</param>
        /// <param name="e">args</param>
        protected abstract void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e);

        /// <summary>
        /// Base constructor
        /// </summary>
        protected MusicItemListViewBase() {
            // Hooks data context replacement so property change subscriptions always follow the
            // current view model instead of a stale one.
            this.DataContextChanged += this.OnDataContextChanged;    
        }

        /// <summary>
        /// Check whether or not display/hide music
        /// </summary>
        /// <param name="obj">music item</param>
        /// <returns>true to show this item, otherwise false</returns>
        protected virtual bool FilterMusicViewModel(object obj) {
            // Every filter predicate must pass for the item to stay visible; with an empty Filters
            // list, All returns true and every item is shown.
            IMusicViewModel musicItemViewModel = obj as IMusicViewModel;
            IMusicItemsViewModel musicItemsViewModel = (IMusicItemsViewModel)this.DataContext;
            bool isFilteredOut = !musicItemsViewModel.Filters.All(p => p(musicItemViewModel));
            // Side effect: the result is also written back to the view model, so IsFilteredOut
            // reflects the last filter pass and not only the visible list.
            musicItemViewModel.IsFilteredOut = isFilteredOut;
            return !isFilteredOut;
        }

        /// <summary>
        /// Get item area
        /// </summary>
        /// <param name="itemRect">active list box item</param>
        /// <returns>item rect</returns>
        protected override Rect GetItemArea(Rect itemRect) {
            // Stretches the item rectangle to the full width of the list, so hit testing covers
            // the whole row rather than just the text.
            ListView parent = this.GetListBox() as ListView;
            if (null == parent) {
                return itemRect;
            }
            itemRect.Width = parent.ActualWidth;
            return itemRect;
        }

        /// <summary>
        /// Preview key down
        /// </summary>
        /// <param name="sender">obj</param>
        /// <param name="args">arguments</param>
        protected void OnPreviewKeyDown(object sender, KeyEventArgs args) {
            ListBox listBox = sender as ListBox;
            // Only the space key toggles the selection, and only when something is selected; other
            // keys keep their normal list behaviour.
            if (null == listBox || args.Key != Key.Space || listBox.SelectedItems.Count <= 0) {
                return;
            }
            // With several rows selected, only SelectedItem, the first one, is toggled.
            this.UpdateSelection(listBox.SelectedItem as IMusicViewModel);
        }        

        /// <summary>
        /// Data context properties changed
        /// </summary>
        /// <param name="sender"><see cref="DependencyPropertyChangedEventHandler"/></param>
        /// <param name="e">Event Args</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Both casts throw if a data context does not implement INotifyPropertyChanged, so
            // views of this type need notifying view models.
            INotifyPropertyChanged oldViewModel = (INotifyPropertyChanged)e.OldValue;
            INotifyPropertyChanged newViewModel = (INotifyPropertyChanged)e.NewValue;

            // Unsubscribes the old view model first, so a replaced view model can no longer drive
            // this view or keep it alive through its event.
            if (null != oldViewModel) {
                oldViewModel.PropertyChanged -= this.OnDataContextPropertyChanged;
            }
            if (null != newViewModel) {
                newViewModel.PropertyChanged += this.OnDataContextPropertyChanged;
            }
        }        
    }
}
