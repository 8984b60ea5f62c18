namespace CalneVio.Media.ViewModel.Music
{
    ///<summary>
    /// Defines an all encompasing view of music content used by the Collections view.
    ///</summary>
    public sealed class AllMusicViewModel : CollectionsViewModel
    {
        public override Torrora.Media.Sync.MusicSelectionMode SelectionViewType
        {
            get
            {
                return Torrora.Media.Sync.MusicSelectionMode.BrowseAllMusic;
            }
        }

        /// <summary>
        /// The all-music view reports no pending selections, so it never holds back navigation or
        /// prompts the way the collections view does.
        /// </summary>
        public override bool HasPendingSelections
        {
            get { return false; }
        }
    }
}
