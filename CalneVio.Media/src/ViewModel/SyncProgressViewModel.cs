/*
 * A ProgressViewModel subtype that adds no members; its constructor only calls the base
 * constructor.
 */
using CalneVio.Common.ViewModel;

namespace CalneVio.Media.ViewModel
{
    public class SyncProgressViewModel : ProgressViewModel
    {
        public SyncProgressViewModel()
            : base()
        {
        }
    }
}
