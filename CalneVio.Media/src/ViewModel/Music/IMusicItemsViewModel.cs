using System;
using System.Collections.ObjectModel;

namespace CalneVio.Media.ViewModel.Music
{
    /// <summary>
    /// The operational interface of a view that displays music items.
    /// </summary>
    public interface IMusicItemsViewModel : IDisposable
    {
        /// <summary>
        /// Gets or sets a list of predicates that can be used to filter the global music list.
        /// </summary>
        ObservableCollection<Predicate<IMusicViewModel>> Filters { get; set; }

        /// <summary>
        /// Gets or sets whether the items are active in a feature-filtered view.
        /// </summary>
        bool IsFeatureViewActive { get; set; }

        /// <summary>
        /// Gets or sets a string to filter by.
        /// </summary>
        string FilterString { get; set; }

        /// <summary>
        /// Gets whether any selection changes are still pending.
        /// </summary>
        bool HasPendingSelections { get; }
    }
}
