namespace CalneVio.Documents.Controllers
{ 
    using Torrora.Common.Filesystem;
    using CalneVio.Services.Tasks;

    /// <summary>
    /// Represents a task to find all Files and Folders under the specified root folder.
    /// </summary>
    public class LoadFolderContentTask : Task
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadFolderContentTask"/> class.
        /// </summary>
        /// <param name="folder">The root folder to start the search from.</param>
        public LoadFolderContentTask(IFolderPath folder)
            : base("Folders_And_Files_Add_Task")
        {
            // Holds the root folder the search starts from; it is set only here and cannot be
            // changed afterwards.
            SelectedPath = folder;
        }

        /// <summary>
        /// Gets the path of the current folder being searched.
        /// </summary>
        public IFolderPath SelectedPath { get; private set; }
    } 
}
