using System.Collections.Generic;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The device's perimeters as IHandheldAgentService returns them; callers only enumerate them.
    /// </summary>
    public interface IDevicePerimeters : IEnumerable<IDevicePerimeter>
    {
    }
}
