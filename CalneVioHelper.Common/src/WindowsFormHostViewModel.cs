/*
 * Holds a WinForms host control for WPF binding: setting WMPInstance stores it and announces the
 * change for that property.
 */
using CalneVio.Common.ViewModel;
using System.Windows.Forms.Integration;


namespace CalneVioHelper.Common
{
    /// <summary>
    /// 桌面助手中RIMWMP窗口的ViewModel
    /// </summary>
    public partial class WindowsFormHostViewModel : ViewModelBase
    {
        /// <summary>
        /// RIMWMP窗口实例
        /// </summary>
        public WindowsFormsHost WMPInstance { 
            get
            {
                    return _wmpInstance;
            }
            set
            {
                _wmpInstance = value;
                // Raised on every set, even when the same instance is assigned again.
                this.OnPropertyChanged("WMPInstance");
            }
        }
    }
}
