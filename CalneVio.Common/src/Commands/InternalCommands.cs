/*
 * Declares a fixed set of Composite Application Library composite commands that act as in-process
 * message channels between modules. A part that wants to react registers its own command with a
 * composite, and a part that announces something executes the composite, which forwards the
 * parameter to the registered commands. Each field is readonly and created once during type
 * initialization, so registrations made anywhere are seen by every sender. The nested classes are
 * parameter objects for some of these commands; QueryApplicationExitData lets each receiver that
 * gets it record a veto and a reason.
 */
using System;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace CalneVio.Common.Commands
{
    public static class InternalCommands
    {
        public static readonly CompositeCommand QueryApplicationExit = new CompositeCommand();

        public static readonly CompositeCommand ApplicationMinimizedCommand = new CompositeCommand();

        public static readonly CompositeCommand ForgetDeviceCommand = new CompositeCommand();

        public static readonly CompositeCommand ResetToDefaultSettings = new CompositeCommand();

        public static readonly CompositeCommand SaveDefaultSettings = new CompositeCommand();

        public static readonly CompositeCommand CancelDefaultSettings = new CompositeCommand();

        public static readonly CompositeCommand SaveDeviceOptions = new CompositeCommand();

        public static readonly CompositeCommand CancelDeviceOptions = new CompositeCommand();

        public static readonly CompositeCommand ApplicationExit = new CompositeCommand();

        public static readonly CompositeCommand BackgroundApplicationExit = new CompositeCommand();

        public static readonly CompositeCommand BackgroundApplicationDispose = new CompositeCommand();

        public static readonly CompositeCommand EnlistDeviceOptionsCommand = new CompositeCommand();

        public static readonly CompositeCommand EnlistSyncAllTasksCommand = new CompositeCommand();

        public static readonly CompositeCommand EnlistForeignDataMigrationCommand = new CompositeCommand();

        public static readonly CompositeCommand BackupOldDeviceCompleted = new CompositeCommand();

        public static readonly CompositeCommand RestoreToNewDeviceCompleted = new CompositeCommand();

        public static readonly CompositeCommand CopySettingsToTargetDevice = new CompositeCommand();

        public static readonly CompositeCommand NewDeviceWizardInitialization = new CompositeCommand();

        public static readonly CompositeCommand NewDeviceWizardUninitialization = new CompositeCommand();

        public static readonly CompositeCommand LaunchDeviceWipeWindow = new CompositeCommand();

        public static readonly CompositeCommand WizardCanceledCommand = new CompositeCommand();

        public static readonly CompositeCommand RefreshAtMidnight = new CompositeCommand();

        public static readonly CompositeCommand SelectedDeviceChangedCommand = new CompositeCommand();

        public static readonly CompositeCommand DeviceListUpdatedCommand = new CompositeCommand();

        public static readonly CompositeCommand DeviceDropCommand = new CompositeCommand();

        public static readonly CompositeCommand DeviceDragStartCommand = new CompositeCommand();

        public static readonly CompositeCommand DeviceDragStopCommand = new CompositeCommand();

        public static readonly CompositeCommand RestoreStartedCommand = new CompositeCommand();

        public static readonly CompositeCommand RestoreEndedCommand = new CompositeCommand();

        public static readonly CompositeCommand DeviceMemoryInformationUpdated = new CompositeCommand();

        public static readonly CompositeCommand GetAutoDownloadSoftwareUpdates = new CompositeCommand();

        public static readonly CompositeCommand SetAutoDownloadSoftwareUpdates = new CompositeCommand();

        public static readonly CompositeCommand AutoDownloadSoftwareUpdatesValueChanged = new CompositeCommand();

        /// <summary>
        /// The value that Get/SetAutoDownloadSoftwareUpdates read or write.
        /// </summary>
        public class AutoDownloadSoftwareUpdatesParam
        {
            /// <summary>
            /// Defaults to false until some code sets it.
            /// </summary>
            public bool Enabled { get; set; }
        }

        /// <summary>
        /// The memory figures of a device (DeviceMemoryInformationUpdated).
        /// </summary>
        public class MemoryEventArgs : EventArgs
        {
            public uint PIN { get; set; }

            public CalneVio.Common.Controllers.MemoryArgs MemoryArgs { get; set; }
        }

        public class QueryApplicationExitData
        {
            /// <summary>
            /// Starts with no veto and an empty reason list, so a query no receiver touches still
            /// reads Cancel false with no reasons.
            /// </summary>
            public QueryApplicationExitData(bool isInteractive) : base()
            {
                this.Cancel = false;
                this.IsInteractive = isInteractive;
                // The list is created once here and its setter is private, so every receiver
                // appends to this same instance.
                this.ReasonHtmlList = new CalneVio.Common.Utils.HtmlListString();
            }

            /// <summary>Vetoes the exit (a receiver with work in progress).</summary>
            public void SetCancelTrue()
            {
                // Only ever sets true; a veto from one receiver stays in place for the receivers
                // after it unless one writes the public Cancel setter directly.
                this.Cancel = true;
            }

            /// <summary>The reasons the receivers give for a veto, as HTML list items.</summary>
            public CalneVio.Common.Utils.HtmlListString ReasonHtmlList { get; private set; }

            /// <summary>
            /// Publicly writable as well, so code holding the object can clear a veto that
            /// SetCancelTrue recorded.
            /// </summary>
            public bool Cancel { get; set; }
            
            /// <summary>
            /// Fixed at construction and read-only afterwards, so every receiver sees the same
            /// value the sender passed in.
            /// </summary>
            public bool IsInteractive { get; private set; }
        }
    }
}
