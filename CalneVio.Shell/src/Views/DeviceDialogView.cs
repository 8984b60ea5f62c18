/*
 * Dialog window for device prompts; it passes its DesktopDialogViewModel straight to
 * DesktopDialogWindow.
 */
using System.Windows;
using System.Windows.Controls;

using CalneVio.Common.ViewModel;
using CalneVio.Common.View;

namespace CalneVio.Shell.Views
{
    class DeviceDialogView : DesktopDialogWindow
    {
        public DeviceDialogView(DesktopDialogViewModel viewModel) : base(viewModel)
        {
        }
    }
}
