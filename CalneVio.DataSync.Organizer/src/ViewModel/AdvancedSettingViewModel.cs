using System.Collections.Generic;
using System.Windows.Input;
using CalneVio.Common;
using CalneVio.Common.ViewModel;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>One tab of the advanced settings dialog: its title, its view model and that view model's apply and cancel.</summary>
    public class AdvancedSettingPageViewModel : ViewModelBase
    {
        public AdvancedSettingPageViewModel(string title, object pageViewModel, ICommand applyCommand, ICommand cancelCommand)
        {
            Title = title;
            PageViewModel = pageViewModel;
            ApplyCommand = applyCommand;
            CancelCommand = cancelCommand;
        }

        public string Title { get; private set; }
        public object PageViewModel { get; private set; }
        public ICommand ApplyCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
    }

    /// <summary>
    /// The advanced settings dialog of a category (filters, field mapping, folders): OK applies every
    /// tab, Cancel cancels every tab, and either one then completes the dialog.
    /// </summary>
    public class AdvancedSettingViewModel : ViewModelBase
    {
        public delegate void CompleteEventHandler(object sender);

        public event CompleteEventHandler CompleteEvent;

        public AdvancedSettingViewModel(string headline, List<AdvancedSettingPageViewModel> pages)
        {
            Headline = headline;
            Pages = pages;
            ApplyCommand = new CommandBase(p =>
            {
                foreach (AdvancedSettingPageViewModel page in Pages)
                    page.ApplyCommand.Execute(p);
                Complete();
            }, p => Pages.TrueForAll(page => page.ApplyCommand.CanExecute(p)));
            CancelCommand = new CommandBase(p =>
            {
                foreach (AdvancedSettingPageViewModel page in Pages)
                    page.CancelCommand.Execute(p);
                Complete();
            });
        }

        public string Headline { get; private set; }
        public List<AdvancedSettingPageViewModel> Pages { get; private set; }
        public CommandBase ApplyCommand { get; private set; }
        public CommandBase CancelCommand { get; private set; }

        private void Complete()
        {
            if (CompleteEvent != null)
            {
                CompleteEvent(this);
            }
        }
    }
}
