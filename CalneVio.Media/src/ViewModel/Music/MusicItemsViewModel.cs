/*
 * Pairs the music items content with its helper view model. Pending selections are read from the
 * content, and disposal disposes the content but not the helper.
 */
using CalneVio.Common.ViewModel;

namespace CalneVio.Media.ViewModel.Music
{
    public class MusicItemsViewModel : ViewModelBase
    {
        public MusicItemsViewModel(IMusicItemsViewModel content, MusicItemsHelperViewModel musicItemsHelperViewModel)
        {
            Content = content;
            MusicItemsHelperViewModel = musicItemsHelperViewModel;
        }

        public IMusicItemsViewModel Content { get; set; }

        public MusicItemsHelperViewModel MusicItemsHelperViewModel { get; set; }

        public bool HasPendingSelections
        {
            // Content must be non-null here and when disposing.
            get { return Content.HasPendingSelections; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Content.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
