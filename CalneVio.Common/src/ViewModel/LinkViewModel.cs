using System.Windows.Input;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A hyperlink shown in a dialog or view: its text and the command it runs.
    /// </summary>
    public class LinkViewModel : ViewModelBase
    {
        public LinkViewModel(string text, ICommand command)
            : this(text, command, null, null)
        {
        }

        public LinkViewModel(string text, ICommand command, object commandParameter, string automationId)
        {
            Text = text;
            Command = command;
            CommandParameter = commandParameter;
            AutomationId = automationId;
        }

        public string Text { get; private set; }

        public ICommand Command { get; private set; }

        public object CommandParameter { get; private set; }

        public string AutomationId { get; private set; }
    }
}
