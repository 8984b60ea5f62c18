using System;
using System.Windows;
using System.Windows.Input;

namespace CalneVio.Media.ViewModel.FileSystem
{
    /// <summary>
    /// The active <see cref="FsdsListViewModel"/>s viewing active media sources.
    /// </summary>
    public enum ActiveView
    {
        /// <summary>
        /// Thumbnail view.
        /// </summary>
        Thumbnail,

        /// <summary>
        /// Details view.
        /// </summary>
        Details,

        /// <summary>
        /// Content view.
        /// </summary>
        Content,
    }

    /// <summary>
    /// The operational interface for the view model that holds the file and folder info on the user's device.
    /// </summary>
    public interface IComputerFsdsViewModel
    {
        /// <summary>
        /// Creates drag and drop handlers required for dragging and dropping items within and between lists for this data set.
        /// </summary>
        void CreateDragDropHandlers();

        /// <summary>
        /// A method that returns the current DragDropEffects possible
        /// </summary>
        Func<DragDropEffects> DropEffects { get; set; }

        // properties
        /// <summary>
        /// Gets or sets the currently selected FsdsListViewModel
        /// </summary>
        FsdsListViewModel SelectedList { get; set; }

        /// <summary>
        /// Gets the command that removes a list based on a key.
        /// </summary>
        ICommand RemoveListKeyCommand { get; }

        /// <summary>
        /// Gets the command that removes the currently selected list.
        /// </summary>
        ICommand RemoveListCommand { get; }
    }
}
