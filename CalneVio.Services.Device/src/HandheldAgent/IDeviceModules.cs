using System.Collections.Generic;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The device's modules as IHandheldAgentService returns them; callers only enumerate them.
    /// </summary>
    public interface IDeviceModules : IEnumerable<IDeviceModule>
    {
    }
}
