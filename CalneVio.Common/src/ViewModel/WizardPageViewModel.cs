/*
 * Supplies the Cancel, Finish and Next commands for a wizard page, forwarding each to delegates
 * and to the wizard window held by its NavigationViewModel. The cancel flags and CancelCommand
 * itself are static, so all pages share them. Each newly constructed page resets the flags and
 * replaces the command with one bound to itself. The first cancel after a reset also subscribes to
 * DeviceWizardCanCloseEvent and starts a background task that runs the wizard-canceled command.
 * Either path cancels the wizard window at most once until the next reset.
 */
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using CalneVio.Common.Commands;
using CalneVio.Services.Tasks;
using IValidatable = Torrora.Common.Utilities.IValidatable;
using Task = CalneVio.Services.Tasks.Task;
using Validate = Torrora.Common.Utilities.Validate;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Defines a base view model class for use with pages in the device wizard 
    /// </summary>
    public class WizardPageViewModel : ViewModelBase
    {
        #region Fields

        private NavigationViewModel _navigationViewModel;
        private TaskManager _taskManager;
        /// <summary>
        /// Shared by all pages. It is set once the wizard window has been cancelled and cleared by
        /// each constructor.
        /// </summary>
        static bool CancelHandled;
        /// <summary>
        /// Shared by all pages. It guards the one-time subscription and background task in the
        /// cancel command, and each constructor clears it.
        /// </summary>
        static bool EventsInitialized;
        IEventAggregator eventAggregator;

        #endregion

        #region Constructor

        public WizardPageViewModel(NavigationViewModel navigationViewModel)
        {
            Validate.ParamNotNull(navigationViewModel, "navigationViewModel");

            NavigationViewModel = navigationViewModel;
            // Resetting here means any earlier cancel is forgotten once a new page is built.
            CancelHandled = false;
            EventsInitialized = false;
            CreateCommands();
        }

        /// <summary>
        /// Closes the task manager if the cancel command ever created one.
        /// </summary>
        ~WizardPageViewModel()
        {
            if( _taskManager != null)
            {
                _taskManager.Close();
                _taskManager = null;
            }
        }

        #endregion

        #region Properties

        public NavigationViewModel NavigationViewModel
        {
            get
            {
                return _navigationViewModel;
            }

            set
            {
                _navigationViewModel = value;
                OnPropertyChanged("NavigationViewModel");
            }
        }

        public static ICommand CancelCommand
        {
            get;
            private set;
        }

        public ICommand FinishCommand
        {
            get;
            private set;
        }

        public ICommand NextCommand
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        private void CreateCommands()
        {
            // Create the CancelCommand.
            CancelCommand = new CommandBase(obj =>
            {
                // When set, CancelDelegate runs before the window is cancelled. SupressCancel
                // skips this block but not the event setup below it.
                if(NavigationViewModel.SupressCancel == false && CancelHandled == false)
                {
                    if (NavigationViewModel.CancelDelegate != null)
                    {
                        NavigationViewModel.CancelDelegate();
                    }
                    NavigationViewModel.WizardWindow.Cancel();
                    CancelHandled = true;
                }

                if (EventsInitialized == false)
                {
                    EventsInitialized = true;
                    // In the event that the device wizard is canceled or ended via
                    // something other than the standard close buttons, ensure
                    // that proper event signaling occurs and let the view code
                    // finish the close.
                    var container = DesktopApplication.Resolver;
                    eventAggregator = container.Resolve<IEventAggregator>();
                    // The handler is invoked on the UI thread.
                    eventAggregator.GetEvent<DeviceWizardCanCloseEvent>().Subscribe(WizardCanCloseEventHandler, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);

                    _taskManager = new TaskManager("DeviceWizardCanceledEventTaskMGR");
                    var task = new Task("DeviceWizardCanceledEventTask");
                    task.AddOperation(new Operation(() => { InternalCommands.WizardCanceledCommand.Execute(true); }));
                    task.RunOnThreadPool();
                    // The task is already running when it is added to the manager.
                    _taskManager.Add(task);
                }
            });

            // Create the FinishCommand.
            FinishCommand = new CommandBase(obj => FinishCommandExecute());

            // Create the NextCommand.
            NextCommand = new CommandBase(arg =>
                                              {
                                                  if (NavigationViewModel.NextDelegate != null)
                                                  {
                                                      NavigationViewModel.NextDelegate();
                                                  }
                                              });

        }

        private void FinishCommandExecute()
        {
            // The FinishDelegate can veto: Finish runs when no delegate is set or when the
            // delegate returns true.
            if (NavigationViewModel.FinishDelegate == null || NavigationViewModel.FinishDelegate())
            {
                NavigationViewModel.WizardWindow.Finish();
            }
        }

        /// <summary>
        /// Cancels the window only if no cancel has been recorded since the last reset; the bool
        /// payload is ignored.
        /// </summary>
        private void WizardCanCloseEventHandler(bool args)
        {
            if (CancelHandled == false)
            {
                NavigationViewModel.WizardWindow.Cancel();
                CancelHandled = true;
            }
        }

        #endregion


    }

    /// <summary>
    /// A composite presentation event with a bool payload.
    /// </summary>
    public class DeviceWizardCanceledEvent : CompositePresentationEvent<bool>
    {
        public DeviceWizardCanceledEvent()
        {
        }
    }

    /// <summary>
    /// A composite presentation event with a bool payload; this page subscribes to it when the
    /// cancel command first runs.
    /// </summary>
    public class DeviceWizardCanCloseEvent : CompositePresentationEvent<bool>
    {
        public DeviceWizardCanCloseEvent()
        {
        }
    }
}
