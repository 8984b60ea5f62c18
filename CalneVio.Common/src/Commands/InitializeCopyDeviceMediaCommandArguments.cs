/*
 * Carries the device a copy-media command targets, plus a public HasAnyMedia flag that callers set
 * after construction.
 */
namespace CalneVio.Common.Commands
{
    using CalneVio.Services.Device;

    public class InitializeCopyDeviceMediaCommandArguments
    {
        public InitializeCopyDeviceMediaCommandArguments(IDevice device)
        {
            Device = device;
        }

        public IDevice Device;

        public bool HasAnyMedia;
    }
}
