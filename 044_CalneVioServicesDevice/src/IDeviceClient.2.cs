using CalneVio.Services.Device.Events;
using CalneVio.Services.Common.Scheduler;

namespace CalneVio.Services.Device
{
}
