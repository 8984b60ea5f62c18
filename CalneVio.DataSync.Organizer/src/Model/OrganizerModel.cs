/*
 * Static helpers shared by the organizer views: a modal message box with caller-chosen buttons,
 * localized display names for endpoints and data categories, a wait-spinner dialog around a
 * background operation, and device PIN formatting. The spinner helper coordinates the UI
 * dispatcher thread with a thread-pool task. The window is created and shown through the
 * dispatcher, the work starts from its Loaded event, and the ended callback closes it through the
 * dispatcher again. The other helpers are stateless lookups.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;

using CalneVio.Common.Dialogs;
using CalneVio.Common.Extensions;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;

using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.Organizer.ViewModel;
using CalneVio.DataSync.PiSynchFacade;
using Torrora.Common.Utilities;

namespace CalneVio.DataSync.Organizer.Model
{
    internal class OrganizerModel
    {

        #region Command Objects

        /// <summary>
        /// Static, so one composite command instance is shared by every registration in the
        /// process.
        /// </summary>
        internal static readonly CompositeCommand ChangeNavigationIconCommand = new CompositeCommand();

        #endregion

        /// <summary>
        /// Builds a message box view model, replaces its buttons with the given ones in order,
        /// shows the window and returns the Result the view model holds afterwards. Passing no
        /// buttons leaves the button list empty.
        /// </summary>
        internal static MessageBoxResult DisplayDialog(string ImagePath, string MessageText, string ExplanationText, params DialogButton[] DialogButtons)
        {
            DesktopMessageBoxViewModel messageBoxVM = new DesktopMessageBoxViewModel();
            DesktopDialogWindow dialogWindow = new DesktopDialogWindow(messageBoxVM);
            messageBoxVM.Image = ImagePath;
            messageBoxVM.MessageText = MessageText;
            messageBoxVM.ExplanationText = ExplanationText;

            // Clearing first drops whatever buttons the view model starts with, so only the
            // caller's buttons appear.
            messageBoxVM.Buttons.Clear();
            foreach (DialogButton dlgButton in DialogButtons)
            {
                messageBoxVM.Buttons.Add(dlgButton);
            }

            dialogWindow.ShowModalWindow();
            return messageBoxVM.Result;
        }

        /// <summary>
        /// Returns the localized name for an endpoint. The category only matters for
        /// Win32PlainCalendar, and any endpoint without a case falls back to its enum name via
        /// ToString.
        /// </summary>
        internal static string GetEndPointNames(Endpoint endpoint, PiCategory? category)
        {
            switch (endpoint)
            {
                case Endpoint.Google:
                    return Language.Google;
                case Endpoint.GroupWise:
                    return Language.GroupWise;
                case Endpoint.LotusNotes:
                    return Language.LotusNotes;
                case Endpoint.Outlook:
                    return Language.Outlook;
                case Endpoint.Win32PlainContact:
                    return Language.OutlookExpress;
                case Endpoint.Win32PlainCalendar:
                    // Example: Win32PlainCalendar with Task gives WindowsCalendar on WinXP and
                    // iCalendar elsewhere; with Contact it gives WindowsContacts; with Memo or no
                    // category it gives the Vista string.
                    if ((category.HasValue && (category.Value == PiCategory.Calendar || category.Value == PiCategory.Task)))
                    {
                        if (SystemEnvironment.Instance.OsVersion == Torrora.Common.Utilities.OperatingSystem.WinXP)
                            return Language.WindowsCalendar;
                        else
                            return Language.iCalendar;
                    }
                    else if (category.HasValue && category.Value == PiCategory.Contact)
                    {
                        return Language.WindowsContacts;
                    }
                    return Language.Vista;
                case Endpoint.Yahoo:
                    return Language.Yahoo;        
                case Endpoint.GallaVia:
                    return Language.GallaVia;                
                default:

                    break;
            }

            return endpoint.ToString();
        }

        internal static string GetEndPointNames(Endpoint endpoint)
        {
            return GetEndPointNames(endpoint, null);
        }

        /// <summary>
        /// plural only changes the calendar name; the other categories have one string each. Any
        /// value outside the four categories throws NotImplementedException, as do the two lookups
        /// below.
        /// </summary>
        internal static string GetPimCategoryName(PiCategory category, bool plural)
        {
            switch (category)
            {
                case PiCategory.Calendar:
                    return plural ? Language.Calendars : Language.Calendar;
                case PiCategory.Contact:
                    return Language.Contacts;
                case PiCategory.Memo:
                    return Language.Memos;
                case PiCategory.Task:
                    return Language.Tasks;
            }
            throw new NotImplementedException();
        }

        internal static string GetPimCategoryName(PiCategory category)
        {
            return GetPimCategoryName(category, false);
        }

        internal static string GetPimCategoryNameLowerCase(PiCategory category)
        {
            switch (category)
            {
                case PiCategory.Calendar:
                    return Language.FolderSyncCalendar;
                case PiCategory.Contact:
                    return Language.FolderSyncContacts;
                case PiCategory.Memo:
                    return Language.FolderSyncMemos;
                case PiCategory.Task:
                    return Language.FolderSyncTasks;
            }
            throw new NotImplementedException();
        }

        internal static string GetSyncConfigTitle(PiCategory category)
        {
            switch (category)
            {
                case PiCategory.Calendar:
                    return Language.SyncConfigTitleCalendar;
                case PiCategory.Contact:
                    return Language.SyncConfigTitleContacts;
                case PiCategory.Memo:
                    return Language.SyncConfigTitleMemos;
                case PiCategory.Task:
                    return Language.SyncConfigTitleTasks;
            }
            throw new NotImplementedException();
        }

        public delegate void OperationDelegate();
        public delegate void EndedDelegate(bool isFailed);

        /// <summary>
        /// Shows a modal wait-spinner window while operationDelegate runs on the thread pool, then
        /// calls completedDelegate through the task's WhenComplete hook and endedDelegate through
        /// WhenEnded with the task's IsFailed value, before closing the window. Work starts only
        /// from the window's Loaded event, so the spinner is on screen before the operation begins.
        /// A null parentWindow shows the window without an owner.
        /// </summary>
        internal static void LaunchWaitSpinnerDialog(OperationDelegate operationDelegate, 
                                                     string OperationLoggingIdentifier, 
                                                     string title, 
                                                     string message, 
                                                     OperationDelegate completedDelegate, 
                                                     EndedDelegate endedDelegate, 
                                                     Window parentWindow)
        {           

            // this view model contains no model data. It is simply an operation view
            WaitSpinnerViewModel waitSpinnerViewModel = new WaitSpinnerViewModel(title, message);
            DesktopDialogWindow view = null;
            // Dispatcher.Invoke is synchronous, so view is assigned before the load handler is
            // built, and the window is created on the UI thread that later shows and closes it.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Threading.SendOrPostCallback((object a) =>
            {
                view = new DesktopDialogWindow(waitSpinnerViewModel);
            }), null);
            
            RoutedEventHandler loadHandler = new RoutedEventHandler(
                            delegate(object senderobj, RoutedEventArgs eventArgrs)
                            {

                                CalneVio.Services.Tasks.Task waitSpinnerTask = new CalneVio.Services.Tasks.Task("WaitSpinnerTask");
                                // The stopwatch is replaced when the operation starts, so the
                                // measured time covers the operation and what follows it, not the
                                // wait for Loaded.
                                Stopwatch sw = new Stopwatch();
                                waitSpinnerTask.AddOperation(new CalneVio.Services.Tasks.Operation(
                                    delegate() {
                                        sw = Stopwatch.StartNew();
                                        if (operationDelegate != null)
                                        {
                                            operationDelegate();
                                        }
                                    }));

                                waitSpinnerTask.WhenComplete(new CalneVio.Services.Tasks.Operation(
                                    delegate()
                                    {
                                        if (completedDelegate != null)
                                        {
                                            completedDelegate();
                                        }
                                    }));
                                waitSpinnerTask.WhenEnded(new CalneVio.Services.Tasks.Operation(
                                    delegate()
                                    {
                                        // Cancellation is checked first, so a task that reports
                                        // both states is logged only as cancelled, while
                                        // endedDelegate still receives IsFailed.
                                        if (waitSpinnerTask.IsCancelled)
                                        {
                                            LogService.Logger.ErrorFormat("Task:{0} was cancelled by user with exception:{1}", OperationLoggingIdentifier, waitSpinnerTask.FailureReason.ToString());
                                        }
                                        else if (waitSpinnerTask.IsFailed)
                                        {
                                            LogService.Logger.ErrorFormat("Task:{0} failed with exception:{1}", OperationLoggingIdentifier, waitSpinnerTask.FailureReason.ToString());
                                        }
                                        if (endedDelegate != null)
                                        {
                                            endedDelegate(waitSpinnerTask.IsFailed);
                                        }

                                        sw.Stop();
                                        // Keeps the spinner up for at least half a second so it
                                        // does not just flash: an operation that took 120 ms
                                        // sleeps 380 ms, one that took 700 ms gives a negative
                                        // value and no sleep.
                                        int sleepTime = 500 - (int)sw.ElapsedMilliseconds;
                                        if (sleepTime > 0)
                                        {
                                            System.Threading.Thread.Sleep(sleepTime);
                                        }

                                        // WPF windows can only be closed on their dispatcher
                                        // thread, so the close is marshalled there; the null check
                                        // covers a view already cleared by the show block.
                                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Threading.SendOrPostCallback((object a) =>
                                        {
                                            if (view != null)
                                            {
                                                view.Close();
                                            }
                                        }), null);
                                    }));
                                waitSpinnerTask.RunOnThreadPool();
                            });

            // Loaded is hooked before the window is shown so the handler cannot miss the event;
            // once the show call returns, the handler is removed and view is cleared.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Threading.SendOrPostCallback((object a) =>
            {
                view.Loaded += loadHandler;

                if (parentWindow != null)
                {
                    view.ShowModalWindow(parentWindow);
                }
                else
                {
                    view.ShowModalWindow();
                }
                view.Loaded -= loadHandler;
                view = null;
            }), null);
        }

        internal static string GetDevicePin(CalneVio.Services.Device.IDevice device)
        {
            return GetDevicePin(device.PIN);
        }

        internal static string GetDevicePin(uint devicePin)
        {
            // Formats the PIN as eight uppercase hexadecimal digits with leading zeros, e.g. 0x2A
            // gives "0000002A".
            return String.Format("{0:X8}", devicePin);
        }

    }//end class OrganizerModel
}//end namespace
