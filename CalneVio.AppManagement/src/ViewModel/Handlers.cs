/*
 * Connects the application loader's callbacks to the app management tree view model, and supplies
 * WPF helpers that display sizes and pending actions. LoaderClientEventHandler receives loader
 * events and passes errors, task lists and progress to the view model it was built with. It
 * answers message-box and overwrite prompts itself, with no user interaction. SizeHelper turns
 * byte counts into 1024-based units for display. The template selector and value converters map
 * bound values to templates, visibility, margins, image paths and localized text. PendingAction
 * holds one row of pending work and reports when the UI selects it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Device.BackupRestore;
using System.Windows.Controls;
using System.Windows;

namespace CalneVio.AppManagement.ViewModel
{
    public class LoaderClientEventHandler : ILoaderClientEventHandler
    {
        /// <summary>
        /// Set once in the constructor; every forwarded event goes to this view model.
        /// </summary>
        private AppManagementTreeListViewModel _appManagementTreeListViewModel;
        public LoaderClientEventHandler(AppManagementTreeListViewModel appManagementTreeListViewModel)
        {
            _appManagementTreeListViewModel = appManagementTreeListViewModel;
        }

        #region ILoaderClientEventHandler Members

        public void OnOperationBegin(string operationDescription)
        {
        }

        public void OnOperationEnd(string operationDescription)
        {
        }

        public void OnOperationError(string errorDescription)
        {
            // Null or empty error text is dropped, so the view model only sees errors that have a
            // description.
            if (!string.IsNullOrEmpty(errorDescription))
            {
                _appManagementTreeListViewModel.HandleLoadingError(errorDescription);
            }
        }

        public void OnCancelStateChange(bool cancellable)
        {
        }

        public void OnTaskUpdate(ITaskUpdateSummary taskSummary)
        {
            // Maps task ID to description. Dictionary.Add throws ArgumentException if two tasks
            // share an ID, so the summary's task IDs must be unique.
            Dictionary<int, string> TaskList = new Dictionary<int,string>();
            foreach (ITaskInfo task in taskSummary.Tasks)
            {
               TaskList.Add(task.ID, task.Description);
            }
            // A new dictionary is built on each update, so the view model always receives the
            // whole task set from this summary.
            _appManagementTreeListViewModel.SetTasks(TaskList);
        }

        public void OnProgressUpdate(IProgressUpdateSummary progressDetails)
        {
            // The progress summary object is passed through unchanged.
            _appManagementTreeListViewModel.UpdateLoadingProgress(progressDetails);
        }

        public uint OnDisplayMessageBox(string title, string message, uint type)
        {
            // The message is only logged at error level and never shown to the user.
            LogService.Logger.ErrorFormat("Sync application - get message from Application Loader, title: {0}, message: {1}.", title, message);
            // The loader receives 0 whatever the title, message or type.
            return 0;
        }

        public LoaderClientEventPromptResult OnFileOverwritePrompt(IMediaCardFileInformation file1, IMediaCardFileInformation file2)
        {
            // Always answers Yes, so the loader goes ahead without asking; neither file's details
            // are inspected.
            return LoaderClientEventPromptResult.Yes;
        }
        #endregion
    }
}
namespace CalneVio.AppManagement.ViewModel.Helpers
{
    /// <summary>
    /// All unit conversions divide by powers of 1024 and return fractional doubles.
    /// </summary>
    public static class SizeHelper
    {
        public static double ToTigaBytes(long bytes)
        {
            // Divides by 1024^4; for example, 2,199,023,255,552 bytes (2^41) gives 2.0.
            return bytes / (1024.0 * 1024 * 1024 * 1024);
        }

        public static double ToGigaBytes(long bytes)
        {
            return bytes / (1024.0 * 1024 * 1024);
        }

        public static double ToMegaBytes(long bytes)
        {
            return bytes / (1024.0 * 1024);
        }

        public static double ToKiloBytes(long bytes)
        {
            return bytes / 1024.0;
        }

        /// <summary>
        /// The format must use {0} for the rounded number and {1} for the unit text, for example
        /// "{0} {1}".
        /// </summary>
        public static string GetSize(long size, string format)
        {            
            // The thresholds are strict, so a size of exactly 1024^n falls to the next smaller
            // unit. For example, 1024 bytes gives "1024 B", not "1 KB". The last factor is long,
            // so 1024^3 is computed as an int (which fits) and the final product does not
            // overflow.
            if (size > (1024 * 1024 * 1024 * 1024L))
            {
                return String.Format(format, Math.Round(ToTigaBytes(size), 2), "TB");
            } else if (size > (1024 * 1024 * 1024L))
            {
                return String.Format(format, Math.Round(ToGigaBytes(size), 2), "GB");  
            }
            else if (size > (1024 * 1024L))
            {
                // Megabytes keep one decimal: 1,572,864 bytes gives 1.5 MB.
                return String.Format(format, Math.Round(ToMegaBytes(size), 1), "MB");  
            }
            else if (size > (1024L))
            {
                // Kilobytes are rounded to whole numbers with Math.Round's default to-even rule.
                // For example, 1536 bytes (1.5 KB) gives 2, and 2560 bytes (2.5 KB) gives 2.
                return String.Format(format, Math.Round(ToKiloBytes(size), 0), "KB");  
            }
            else
            {
                // Byte counts are whole numbers, so rounding leaves them unchanged. Zero and
                // negative sizes also take this branch.
                return String.Format(format, Math.Round((double)size, 2), "B");  
            }
        }
    }
}

namespace CalneVio.AppManagement.ViewModel
{
    /// <summary>
    /// Picks the toggle template from a Visibility value. When the content is Visible, the selector
    /// offers ShrinkTemplate; when it is Collapsed or Hidden, it offers ExpandTemplate.
    /// </summary>
    public class ExpandTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // FindResource needs a FrameworkElement to search resources from. It throws if the key
            // is not found, so both templates must be reachable from the container.
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item != null && item is Visibility)
            {
                Visibility visibility = (Visibility)item;
                if (visibility == Visibility.Visible)
                {
                    return element.FindResource("ShrinkTemplate") as DataTemplate;
                }
                else
                {
                    return element.FindResource("ExpandTemplate") as DataTemplate;
                }
            }
            // Any item that is not a Visibility, or a container that is not a FrameworkElement,
            // yields null.
            return null;
        }
    }

    /// <summary>
    /// Hides the summary text once there is at least one pending action. Null, an empty collection
    /// or any other type leaves the text Visible.
    /// </summary>
    public class SummaryTextVisibilityConverter : IValueConverter
    {
        public Object Convert(Object o, Type type, Object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Visible;
            if (o != null && o is ObservableCollection<PendingAction>)
            {
                ObservableCollection<PendingAction> observableCollection = o as ObservableCollection<PendingAction>;
                if (observableCollection.Count > 0)
                {
                    visibility = Visibility.Collapsed;
                }
            }
            return visibility;
        }

        public Object ConvertBack(Object o, Type type, Object parameter, CultureInfo culture)
        {
            // Binding is one-way; writing back from the view is not supported.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Indents the name by 20 when it is a non-empty string; otherwise the indent is 8. Only the
    /// left edge gets a margin.
    /// </summary>
    public class ActionNameMarginConverter : IValueConverter
    {
        public Object Convert(Object o, Type type, Object parameter, CultureInfo culture)
        {
            int margin = 8;
            if (o != null && o is string)
            {
                string actionName = o as string;
                if (!String.IsNullOrEmpty(actionName))
                {
                    margin = 20;
                }
            }
            return new Thickness(margin, 0, 0, 0);
        }

        public Object ConvertBack(Object o, Type type, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Maps an UpdateAction to a component resource image path. Downgrade and Reload reuse the
    /// Update image, and any other value or type gives null.
    /// </summary>
    public class ActionImageConverter : IValueConverter
    {
        public Object Convert(Object o, Type type, Object parameter, CultureInfo culture)
        {
            string imageURL = null;
            if (o != null && o is UpdateAction)
            {
                UpdateAction updateAction = (UpdateAction)o;
                if (updateAction == UpdateAction.Required)
                {
                    imageURL = "/CalneVio.AppManagement;component/Resources/Required.png";
                }
                else if (updateAction == UpdateAction.Install)
                {
                    imageURL = "/CalneVio.AppManagement;component/Resources/Install.png";
                }
                else if (updateAction == UpdateAction.Remove)
                {
                    imageURL = "/CalneVio.AppManagement;component/Resources/Remove.png";
                }
                else if (updateAction == UpdateAction.Update)
                {
                    imageURL = "/CalneVio.AppManagement;component/Resources/Update.png";
                }
                else if (updateAction == UpdateAction.Downgrade)
                {
                    imageURL = "/CalneVio.AppManagement;component/Resources/Update.png";
                }
                else if (updateAction == UpdateAction.Reload)
                {
                    imageURL = "/CalneVio.AppManagement;component/Resources/Update.png";
                }
            }
            return imageURL;
        }

        public Object ConvertBack(Object o, Type type, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ActionTextConverter : IValueConverter
    {
        public Object Convert(Object o, Type type, Object parameter, CultureInfo culture)
        {
            // Stays null for values outside the six handled actions, or when the input is not an
            // UpdateAction.
            string actionText = null;
            if (o != null && o is UpdateAction)
            {
                UpdateAction updateAction = (UpdateAction)o;
                if (updateAction == UpdateAction.Required)
                {
                    actionText = Resources.Language.AppRequired;
                }
                else if (updateAction == UpdateAction.Install)
                {
                    actionText = Resources.Language.AppInstall;
                }
                else if (updateAction == UpdateAction.Remove)
                {
                    actionText = Resources.Language.AppRemove;
                }
                else if (updateAction == UpdateAction.Update)
                {
                    actionText = Resources.Language.AppUpdate;
                }
                else if (updateAction == UpdateAction.Downgrade)
                {
                    actionText = Resources.Language.AppDowngrade;
                }
                else if (updateAction == UpdateAction.Reload)
                {
                    actionText = Resources.Language.AppReload;
                }
            }
            return actionText;
        }

        public Object ConvertBack(Object o, Type type, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// One row in the pending-actions list, bound by the converters above through Action and Name.
    /// Size and ActionSize may be null.
    /// </summary>
    public class PendingAction
    {
        public string ID { get; set;}
        public string ParentID { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public uint? Size { get; set; }
        public bool Selected { get; set; }
        public uint? ActionSize { get; set; }
        public UpdateAction Action { get; set; }
        private bool _isUISelected = false;
        /// <summary>
        /// Only a change to true notifies UpdateSelectionDelegate with this row's ID. Setting it to
        /// false just stores the value, and setting true twice notifies twice.
        /// </summary>
        public bool IsUISelected
        {
            get
            {
                return _isUISelected;
            }
            set
            {
                _isUISelected = value;
                if (_isUISelected && UpdateSelectionDelegate != null)
                {
                    UpdateSelectionDelegate(ID);
                }
            }
        }
        /// <summary>
        /// May be left null, in which case selection is stored without notifying anyone.
        /// </summary>
        public UpdateSelection UpdateSelectionDelegate;
      
    }

    /// <summary>
    /// Default column widths: the first group is for the application list, the second for the
    /// pending-action list.
    /// </summary>
    public class CloumnDefaultSize
    {
        public const int AppName = 252;
        public const int AppVersion = 80;
        public const int AppSize = 80;
        public const int AppStatus = 100;
        public const int AppAction = 80;

        public const int PendingName = 252;
        public const int PendingVersion = 80;
        public const int PendingSize = 80;
        public const int PendingAction = 160;
    }
}
