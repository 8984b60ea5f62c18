using System.Windows;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A desktop message box that asks Yes or No (the media feature module's warnings with a "do not show again" box, CalneVio.Media).
    /// </summary>
    public class DesktopMessageBoxYesNoViewModel : DesktopMessageBoxViewModel
    {
        public DesktopMessageBoxYesNoViewModel() : base(MessageBoxButton.YesNo)
        {
        }
    }
}
