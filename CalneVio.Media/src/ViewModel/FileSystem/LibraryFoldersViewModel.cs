namespace CalneVio.Media.ViewModel.FileSystem
{
    /// <summary>
    /// Represents the Library folder
    /// </summary>
    public class LibraryFoldersViewModel
    {
        #region Constructors (1)

        internal LibraryFoldersViewModel(IComputerFsdsViewModel computerFsdsViewModel)
        {
            Data = computerFsdsViewModel;
        }

        #endregion Constructors

        #region Properties (4)

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public IComputerFsdsViewModel Data
        {
            get;
            private set;
        }

        #endregion Properties
    }
}
