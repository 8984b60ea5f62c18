/*
 * A view model for logging settings that works on a SynchEngine. The constructor reloads the
 * configuration and builds two lists of choices: localized level names and retention days from 1
 * to 7. The selected index of each list is mapped onto the engine's LogLevel and LogRetentionDays.
 * OK writes the organizer options, Cancel reloads the configuration, and either failure is logged
 * and shown in an error dialog.
 */
namespace CalneVio.DataSync.Organizer.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;

    using Microsoft.Win32;

    using CalneVio.Common;
    using CalneVio.Common.View;
    using CalneVio.Common.ViewModel;
    using CalneVio.DataSync.Organizer.Model;
    using CalneVio.DataSync.Organizer.Resources;
    using CalneVio.DataSync.PiSynchFacade;

    /// <summary>
    /// LogSettingsViewModel object
    /// </summary>
    public class LogSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// This becomes false only when the constructor's initial configuration reload throws.
        /// </summary>
        private bool isValid = true;

        /// <summary>
        /// The order of this list fixes the index mapping used by LoggingMethods and
        /// SelectedLoggingMethod: 0 is None, 1 is Basic and 2 is Full.
        /// </summary>
        private List<SynchLogLevel> LoggingMethodList;
        private List<string> loggingMethods;
        private SynchEngine _engine;
        private bool? _isLogLevelWritable;
        /// <summary>
        /// The value is read from the registry once and cached in the nullable field. It is true
        /// when the key is missing or has no "InternalUrl" value.
        /// </summary>
        public bool IsLogLevelWritable
        {
            get
            {
                if (!_isLogLevelWritable.HasValue)
                {
                    var registrykey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Research In Motion\\GallaVia Desktop\\Device Characteristics");
                    _isLogLevelWritable = (registrykey == null || registrykey.GetValue("InternalUrl", null) == null);
                }
                return _isLogLevelWritable.Value;
            }
        }

        public LogSettingsViewModel(SynchEngine engine)
        {
            _engine = engine;
            this.CancelCommand = new CommandBase(arg =>
                                   {
                                       try
                                       {
                                           _engine.ReLoadConfiguration();
                                       }
                                       catch (Exception e)
                                       {
                                           LogService.Logger.ErrorFormat("Failed to reload configuration", e);
                                           ReportError();
                                       }
                                   });

            this.OkCommand = new CommandBase(arg =>
                                {
                                    try
                                    {
                                        _engine.WriteOrganizerOptions();
                                    }
                                    catch (Exception e)
                                    {
                                        LogService.Logger.ErrorFormat("Failed to reload configuration", e);
                                        ReportError();
                                    }
                                });

            // Opens the log file path through Process.Start, so the shell's default handler for
            // the file is used. Failures are only logged, and no dialog is shown.
            ViewOrganizerSyncLogCommand = new CommandBase(arg =>
            {
                try
                {
                    Process.Start(engine.SyncLogFilePath);
                }
                catch (Exception e)
                {
                    LogService.Logger.ErrorFormat("Error viewing log file.", e);
                }
            });



            LoggingMethodList = new List<SynchLogLevel> { SynchLogLevel.None, SynchLogLevel.Basic ,SynchLogLevel.Full };


            try
            {
                // Even if this reload throws, the level and retention values below are still read
                // from the engine's current state.
                _engine.ReLoadConfiguration(false);
            }
            catch (Exception e)
            {
                isValid = false;
                LogService.Logger.ErrorFormat("Failed to reload configuration", e);
                ReportError();
            }


            SynchLogLevel logLevel = _engine.LogLevel;

            PopulateLoggingMethods();
            // IndexOf returns -1 when the engine's level is not one of the three listed; for
            // example, Basic gives 1.
            selectedLoggingMethod = LoggingMethodList.IndexOf(logLevel);

            logSaveDurations = new List<int>();
            // The days run from 1 to 7, so each list index equals the number of days minus 1.
            for (int i = 1; i <= 7; i++)
            {
                logSaveDurations.Add(i);
            }

            // For example, 3 retention days gives index 2. This relies on LogRetentionDays being
            // between 1 and 7.
            selectedLogSaveDuration = _engine.LogRetentionDays-1;
        }

        /// <summary>
        /// Shows a modal error dialog owned by the active window, and blocks until the user
        /// dismisses it.
        /// </summary>
        private void ReportError()
        {
            var messageBoxViewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK)
            {
                MessageText = Language.SyncOptionErrorHeadline,
                ExplanationText = Language.SyncOptionErrorDescription,
                Image = "/CalneVio.Common;component/Resources/error.png",
            };
            DesktopDialogWindow window = new DesktopDialogWindow(messageBoxViewModel);
            window.Owner = SyncWindowUtility.GetActiveWindow();
            window.ShowDialog();
        }

        /// <summary>
        /// Builds the localized names in the same order as LoggingMethodList, so the two lists line
        /// up index by index. A level with no case here fails a Debug.Assert and then throws
        /// NotImplementedException.
        /// </summary>
        private void PopulateLoggingMethods()
        {
            loggingMethods = new List<string>();

            foreach (var ll in LoggingMethodList)
            {
                switch (ll)
                {
                    case SynchLogLevel.None:
                        LoggingMethods.Add(Language.None);
                        break;
                    case SynchLogLevel.Basic:
                        LoggingMethods.Add(Language.Basic);
                        break;
                    case SynchLogLevel.Full:
                        LoggingMethods.Add(Language.Full);
                        break;
                    default:
                        System.Diagnostics.Debug.Assert(false);
                        throw new NotImplementedException();
                }
            }
        }


        #region Properties
        public CommandBase CancelCommand { get; private set; }

        /// <summary>
        /// Gets the OkCommand.
        /// </summary>
        public CommandBase OkCommand { get; private set; }

        /// <summary>
        /// Gets the ViewOrganizerSyncLogCommand.
        /// </summary>
        public CommandBase ViewOrganizerSyncLogCommand { get; private set; }

        public List<string> LoggingMethods
        {
            get { return this.loggingMethods; }
        }

        private int selectedLoggingMethod;
        public int SelectedLoggingMethod
        {
            get
            {

                return selectedLoggingMethod;
            }
            set
            {

                // The value is used directly as a list index. The level is written to the engine
                // and read back, and the index is stored only if the engine kept that level.
                // PropertyChanged is raised either way, so a bound control re-reads the index and
                // snaps back if the engine rejected the change. For example, 2 sets Full.
                _engine.LogLevel = LoggingMethodList[value];
                if(_engine.LogLevel==LoggingMethodList[value])
                    selectedLoggingMethod = value;
                this.OnPropertyChanged("SelectedLoggingMethod");
            }
        }

        private List<int> logSaveDurations;
        public List<int> LogSaveDuration
        {
            get { return this.logSaveDurations; }
        }

        private int selectedLogSaveDuration;
        public int SelectedLogSaveDuration
        {
            get
            {
                return selectedLogSaveDuration;
            }
            set
            {
                // This works the same way as the level setter. For example, value 4 writes 5 days,
                // and the index is stored only if the engine reports 5 afterwards.
                _engine.LogRetentionDays = this.logSaveDurations[value];
                if (_engine.LogRetentionDays == this.logSaveDurations[value])
                    selectedLogSaveDuration = value;
                this.OnPropertyChanged("SelectedLogSaveDuration");
            }
        }

        public bool IsValid
        {
            get
            {
                return isValid;
            }
        }
        #endregion
    }
}
