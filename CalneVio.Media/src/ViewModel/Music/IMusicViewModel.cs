using Torrora.Media;

namespace CalneVio.Media.ViewModel.Music
{
    /// <summary>
    /// The operational interface for the media item music view model.
    /// </summary>
    public interface IMusicViewModel : ISelectableMediaViewModel
    {
        /// <summary>
        /// Gets the name of the view model.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the text that can be filtered on.
        /// </summary>
        string FilterText { get; }

        /// <summary>
        /// Gets or sets whether the item is filtered out in the current context.
        /// </summary>
        bool IsFilteredOut { get; set; }

        /// <summary>
        /// Gets or sets whether the item is enabled in the current context.
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Gets the underlying metadata object.
        /// </summary>
        IMediaItem Item { get; }

        /// <summary>
        /// Sets the checked state without triggering the model's persistence command.  May trigger a view event.
        /// </summary>
        /// <param name="newCheckState">The checked state.</param>
        void SetCheckedNoCommand(bool newCheckState);
    }
}
