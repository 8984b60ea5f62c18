/*
 * Queues a delegate on a dispatcher without waiting for it to run.
 */
namespace System.Windows.Threading
{
    using System.Threading;

    public static class DispatcherExtensions
    {
        public static void InvokeHandler(this Dispatcher dispatcher, ThreadStart action)
        {
            // Returns at once; the action runs later on the dispatcher's thread.
            dispatcher.BeginInvoke(action);
        }
    }
}
