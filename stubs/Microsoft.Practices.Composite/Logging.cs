// Stand-in for Composite WPF v2's logger facade (Microsoft.Practices.Composite.Logging), written from the
// project's calls: the bootstrapper's logger, registered in the container; the default writes to Trace.
using System.Diagnostics;

namespace Microsoft.Practices.Composite.Logging
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    internal class TraceLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority)
        {
            Trace.WriteLine(string.Format("{0} ({1}): {2}", category.ToString().ToUpperInvariant(), priority, message));
        }
    }
}
