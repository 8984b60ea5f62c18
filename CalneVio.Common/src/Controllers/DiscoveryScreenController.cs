using Torrora.Common.Utilities;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Tasks;

namespace CalneVio.Common.Controllers
{
    /// <summary>
    /// Switches the main window between this feature's discovery screen and its feature view.
    /// </summary>
    public class DiscoveryScreenController : ControllerBase
    {
        public DiscoveryScreenController(DiscoveryScreenViewModelBase viewModel)
            : base(viewModel)
        {
            ViewModel = viewModel;
            // ShowFeature runs on the thread pool. IsWaitingForFeature stays true until the task
            // completes. The task name comes from the view model type, e.g. ContactsViewModel
            // gives "ShowFeatureContactsViewModelTask".
            ViewModel.ShowFeatureCommand = new CommandBase(arg =>
                {
                    ViewModel.IsWaitingForFeature = true;

                    Task task =
                        new Task(string.Format("ShowFeature{0}Task", ViewModel.GetType().Name));

                    task.AddOperation(new Operation(ShowFeature));

                    task.WhenComplete(new Operation(
                            () => { ViewModel.IsWaitingForFeature = false; }));

                    task.RunOnThreadPool();
                });
        }

        protected DiscoveryScreenViewModelBase ViewModel { get; set; }

        /// <summary>
        /// Show either the discovery screen or the main window depending on the state
        /// </summary>
        public void ShowActiveContent()
        {
            // Content is replaced only while the main window shows this feature or its discovery
            // screen, so other features' content is left alone.
            if ((ViewModel.MainWindowViewModel.Content == ViewModel.FeatureViewModel)
                || (ViewModel.MainWindowViewModel.Content == ViewModel))
            {
                ViewModel.MainWindowViewModel.Content = GetActiveContent();
            }
        }

        /// <summary>
        /// Returns which view is currently active.
        /// </summary>
        /// <returns>
        /// The discovery screen or the main window depending on the state.
        /// </returns>
        public ViewModelBase GetActiveContent()
        {
            if (ViewModel.ShowDiscoveryScreen)
            {
                return ViewModel;
            }

            return ViewModel.FeatureViewModel;
        }

        /// <summary>
        /// Re-initializes the discovery screen for a new session.
        /// </summary>
        public void Reset()
        {
            ViewModel.Initialize();
        }

        /// <summary>
        /// The method which performs the actual switch to the main window.
        /// </summary>
        protected virtual void ShowFeature()
        {
            // Switches only if the discovery screen is showing, so a page the user has since moved
            // to is not replaced.
            if (ViewModel.MainWindowViewModel.Content == ViewModel)
            {
                ViewModel.MainWindowViewModel.Content = ViewModel.FeatureViewModel;
            }

            // When IsDoNotShowAgainDisabled is set, ShowDiscoveryScreen is cleared. Otherwise the
            // screen is hidden only for the current session.
            if (ViewModel.IsDoNotShowAgainDisabled)
            {
                ViewModel.ShowDiscoveryScreen = false;
            }
            else
            {
                ViewModel.SuppressDiscoveryScreenForCurrentSession();
            }
        }
    }
}
