/*
 * Two timer types that carry a device and a token object, so an elapsed handler can read both from
 * the timer that raised it. One derives from System.Timers.Timer, whose Elapsed event runs on a
 * thread-pool thread. The other derives from DispatcherTimer, whose Tick event runs on the
 * dispatcher thread.
 */
using CalneVio.Services.Device;
using System.Timers;
using System.Windows.Threading;

namespace CalneVio.CertSync.Model
{
    internal class CertSyncTimer : Timer
    {
        private object _token;
        private IDevice _device;

        public CertSyncTimer()
            : base()
        {
        }
        public object Token { get { return _token; } set { _token = value; } }
        public IDevice Device { get { return _device; } set { _device = value; } }
    }

    internal class CertSyncDispatcherTimer : DispatcherTimer
    {
        private object _token;
        private IDevice _device;

        public CertSyncDispatcherTimer()
            : base()
        {
        }
        public object Token { get { return _token; } set { _token = value; } }
        public IDevice Device { get { return _device; } set { _device = value; } }
    }
}
