using System.Collections.Generic;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The device's ALX groups as IHandheldAgentService returns them; callers only enumerate them.
    /// </summary>
    public interface IDeviceALXGroups : IEnumerable<IDeviceALXGroup>
    {
    }
}
