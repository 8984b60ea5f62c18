/*
 * Adds a display name, fixed by the constructor, and a Size string to a range; Size notifies
 * bindings on every assignment, even unchanged ones.
 */
namespace CalneVio.Common.ViewModel
{
    public class MemoryRangeViewModel : RangeViewModel
    {
        private string _size;

        public MemoryRangeViewModel(string displayName)
        {
            this.DisplayName = displayName;
        }

        public string Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                OnPropertyChanged("Size");
            }
        }
    }
}
