/*
 * An immutable pair of source and target devices, both typed as object, set once in the
 * constructor.
 */
namespace CalneVio.Common.Commands
{
    public class CopyDeviceSettingsArgs
    {
        public object SourceDevice { get; private set; }
        public object TargetDevice { get; private set; }

        public CopyDeviceSettingsArgs(object sourcedevice, object targetdevice)
        {
            SourceDevice = sourcedevice;
            TargetDevice = targetdevice;
        }
    }
}
