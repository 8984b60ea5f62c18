/*
 * Holds the percentage and brush for one range. Both setters raise a change notification on every
 * assignment, and Percent is stored as given with no bounds check.
 */
using System.Windows.Media;

namespace CalneVio.Common.ViewModel
{
    public class RangeViewModel : ViewModelBase
    {
        private double _percent;
        private Brush _brush;

        public double Percent
        {
            get
            {
                return _percent;
            }
            set
            {
                _percent = value;
                OnPropertyChanged("Percent");
            }
        }

        public Brush Brush
        {
            get
            {
                return _brush;
            }
            set
            {
                _brush = value;
                OnPropertyChanged("Brush");
            }
        }
    }
}
