/*
 * Exposes a progress display's description, current and maximum values, and an optional cancel
 * command.
 */
using System.Windows.Input;

namespace CalneVio.Common.ViewModel
{
    public interface IProgressViewModel
    {
        string Description { get; }
        bool CancelEnabled { get; }
        ICommand CancelCommand { get; }
        int ProgressValue { get; }
        int ProgressMaxValue { get; }
    }
}
