/*
 * Exposes the hosted Windows Forms control as a bindable property, calling OnPropertyChanged on
 * every assignment, including one that repeats the same value.
 */
using CalneVio.Common.ViewModel;
using System.Windows.Forms.Integration;

namespace CalneVioHelper.Common
{
    public partial class WindowsFormHostViewModel : ViewModelBase
    {
        public WindowsFormsHost WMPInstance
        {
            get { return _wmpInstance; }
            set
            {
                _wmpInstance = value;
                OnPropertyChanged("WMPInstance");
            }
        }
    }
}
