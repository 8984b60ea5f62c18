using CalneVio.Services.Device.Events;
using Torrora.Common.Utilities.XmlStdHost;
using CalneVio.Services.Common.Scheduler;

namespace CalneVio.Services.Device
{
}
