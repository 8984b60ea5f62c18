using System.Collections.Generic;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The device's service books as IHandheldAgentService returns them; callers only enumerate them.
    /// </summary>
    public interface IDeviceServiceBooks : IEnumerable<IDeviceServiceBook>
    {
    }
}
