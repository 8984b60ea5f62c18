using CalneVio.Common.ViewModel;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>A dialog with a title, a message and the wait spinner, shown while an operation runs.</summary>
    internal class WaitSpinnerViewModel : DesktopDialogViewModel
    {
        internal WaitSpinnerViewModel(string title, string message)
        {
            Title = title;
            MessageText = message;
            ShowWaitSpinner = true;
        }
    }
}
