using System;
using System.Windows;
using CalneVio.Common.Commands;
using CalneVio.Services.Common;
using CalneVio.Services.Device;

namespace CalneVio.Common.Handlers
{
    public class DeviceDropTargetArgs
    {
        public IDevice Device { get; private set; }
        public IDeviceDropData DroppedData { get; private set; }
        public object ShellDropData { get; private set; }

        public DeviceDropTargetArgs(IDevice device, IDeviceDropData droppedData, object shellDropData)
        {
            Device = device;
            DroppedData = droppedData;
            ShellDropData = shellDropData;
        }
    }

    /// <summary>
    /// Accepts shell file drops from anywhere, and device drop data only when the data allows it
    /// for this target.
    /// </summary>
    public class DeviceDropTargetHandler : DropTargetHandlerBase
    {
        public const String DeviceDropDataFormat = "DropObjects";
        private readonly IDevice _device;

        /// <summary>
        /// Constructs a <see cref="DeviceDropTargetHandler"/>.
        /// </summary>
        /// <param name="device">A specific <see cref="IDevice"/> to drop to, can be null</param>
        public DeviceDropTargetHandler(IDevice device)
        {
            _device = device;
            // The base class calls this delegate to decide the drag effect.
            _getDropEffects = GetDropEffects;
        }

        /// <summary>
        /// Perform a check if it is possible to drop the data onto the target device.
        /// </summary>
        public DragDropEffects GetDropEffects()
        {
            if (DropData == null)
            {
                return DragDropEffects.None;
            }

            // File drops are accepted even when the device is disconnected or absent.
            if (DropData.GetDataPresent(DataFormats.FileDrop))
            {
                return DragDropEffects.Copy;
            }

            var data = DropData.GetData(DeviceDropDataFormat) as IDeviceDropData;

            // With no device, CanDropExecute receives null and decides alone.
            if (_device == null)
            {
                // No device -- only drop data that can execute without a device is OK.
                return (data != null && data.CanDropExecute(_device)) 
                    ? DragDropEffects.Copy 
                    : DragDropEffects.None;
            }

            return (_device.IsConnected && data != null && data.CanDropExecute(_device))
                ? DragDropEffects.Copy
                : DragDropEffects.None;
        }

        public override void AttachHandler(IDataObject dataObject)
        {
            DropData = dataObject;
            IsAttached = true;
        }

        public override void DropTarget(IDataObject dataObject)
        {
            // A direct cast: data of another type under DeviceDropDataFormat throws here; absent
            // data gives null.
            var deviceDropData = (IDeviceDropData)dataObject.GetData(DeviceDropDataFormat);
            var shellDropData = dataObject.GetData(DataFormats.FileDrop);
            // Both payloads are forwarded; for a file drop deviceDropData is null.
            InternalCommands.DeviceDropCommand.Execute(new DeviceDropTargetArgs(_device, deviceDropData, shellDropData));
        }

        public override void ReleaseHandler()
        {
            DropData = null;
            IsAttached = false;
        }

        /// <summary>The files of a file drop being dragged over the device; null for other data.</summary>
        public override System.Collections.Generic.IEnumerable<string> Paths
        {
            get { return DropData == null ? null : DropData.GetData(DataFormats.FileDrop) as string[]; }
        }

        private IDataObject DropData { get; set; }
    }
}
