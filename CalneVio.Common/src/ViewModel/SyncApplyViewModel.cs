using System.Windows.Input;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A sync (or apply) button of the status bar (SyncApplyView): the command it runs, its kind and, for a kind
    /// without a standard caption, its text. Features put it into their StatusBarContent.
    /// </summary>
    public class SyncApplyViewModel : ViewModelBase
    {
        public SyncApplyViewModel(ICommand command, SyncApplyType type)
            : this(command, type, null)
        {
        }

        public SyncApplyViewModel(ICommand command, SyncApplyType type, string text)
        {
            Command = command;
            Type = type;
            Text = text;
        }

        public ICommand Command { get; private set; }

        public SyncApplyType Type { get; private set; }

        public string Text { get; private set; }
    }
}
