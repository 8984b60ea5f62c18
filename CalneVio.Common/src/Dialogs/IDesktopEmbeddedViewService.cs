/*
 * Raises an embedded view model on a device's view, chosen by device object or by PIN, or
 * globally, and returns a bool from each call.
 */
using CalneVio.Services.Device;

namespace CalneVio.Common.Dialogs
{
    public interface IDesktopEmbeddedViewService
    {
        bool RaiseDeviceEmbeddedView(IDevice device, DesktopEmbeddedViewModelBase viewModel);
        bool RaiseDeviceEmbeddedView(uint devicePin, DesktopEmbeddedViewModelBase viewModel);
        bool RaiseGlobalDesktopEmbeddedView(DesktopEmbeddedViewModelBase viewModel);
    }
}
