/*
 * Declares the Windows Forms host field this view model keeps.
 */
using System.Windows.Forms.Integration;

namespace CalneVioHelper.Common
{
    public partial class WindowsFormHostViewModel
    {
        private WindowsFormsHost _wmpInstance;
    }
}
