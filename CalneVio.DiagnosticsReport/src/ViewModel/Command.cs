using System;
using CalneVio.Common;

namespace CalneVio.DiagnosticsReport.ViewModel
{
    /// <summary>
    /// The command type of BugReportViewModel: an action with an optional can-execute predicate, which is
    /// CalneVio.Common's CommandBase.
    /// </summary>
    public class Command : CommandBase
    {
        public Command(Action<object> action)
            : base(action)
        {
        }

        public Command(Action<object> action, Predicate<object> canExecute)
            : base(action, canExecute)
        {
        }
    }
}
