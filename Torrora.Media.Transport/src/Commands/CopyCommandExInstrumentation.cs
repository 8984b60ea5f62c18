/*
 * Times the phases of one or more CopyCommandEx runs and writes a breakdown to the file-copy log.
 * AddCopyCommand hooks each command's InstrumentationNotification event to one handler. That
 * handler turns each Started/Finished pair (or Created/Started pair) into a running total, one
 * TimeSpan per phase. All subscribed commands share these totals and start stamps, so the figures
 * add up across commands. The report is written when the command added last raises
 * CommandFinished; finishes from earlier commands write nothing.
 */
namespace Torrora.Media.Transport.Commands
{
    #region usings

    using System;
    using System.Collections.Generic;
    using Torrora.Application.Logging;
    using Torrora.Application.Utilities.Constants;

    #endregion

    /// <summary>
    /// Phase markers a command raises; each Finished value pairs with the Started value of its
    /// phase, and CopyTaskStarted pairs with CopyTaskCreated to measure the wait before a copy task
    /// runs.
    /// </summary>
    public enum CopyInstrumentationNotifications
    {
        CommandStarted,
        CommandFinished,
        CopyStarted,
        CopyFinished,
        CheckSourceStarted,
        CheckSourceFinished,
        CheckTargetStarted,
        CheckTargetFinished,
        MoveFileStarted,
        MoveFileFinished,
        GetTargetSizeStarted,
        GetTargetSizeFinished,
        CopyTaskCreated,
        CopyTaskStarted,
        CreateFoldersFinished,
        CreateFoldersStarted
    }

    public class CopyCommandExInstrumentation
    {
        #region Constructors

        public CopyCommandExInstrumentation()
        {
        }

        #endregion

        #region // ** fields **

        private readonly List<CopyCommandEx> _copyCommands = new List<CopyCommandEx>();

        /// <summary>
        /// Set on the first CommandStarted only, so it marks the start of the whole batch rather
        /// than of one command.
        /// </summary>
        private DateTime _commandStarted;
        /// <summary>
        /// Start stamps are single fields shared by all subscribed commands: a Finished adds the
        /// time since the latest Started of its phase, whichever command raised it.
        /// </summary>
        private DateTime _copyStarted;
        private DateTime _copyTaskCreated;
        private DateTime _createFoldersStart;
        private CopyCommandEx _lastCopyCommand;
        private DateTime _moveFileStarted;
        private DateTime _sourceExistsStarted;
        /// <summary>
        /// Running totals, one per phase; nothing in this class resets them, so they keep growing
        /// across every command subscribed to this instance.
        /// </summary>
        private TimeSpan _totalCheckSource = new TimeSpan(0);
        private TimeSpan _totalCopyTime = new TimeSpan(0);
        private TimeSpan _totalCreateFolders = new TimeSpan(0);
        private TimeSpan _totalMoveTime = new TimeSpan(0);
        private TimeSpan _totalTargetExists = new TimeSpan(0);
        private TimeSpan _totalTargetSize = new TimeSpan(0);
        private TimeSpan _totalTaskStart = new TimeSpan(0);
        private DateTime _targetExistsStarted;
        private DateTime _targetSizeStarted;

        #endregion
        
        #region Public

        /// <summary>
        /// Subscribes before the command raises anything, since notifications raised earlier are
        /// never seen; the command added last becomes the one whose finish triggers the report.
        /// </summary>
        public void AddCopyCommand(CopyCommandEx copyCommand)
        {
            SubscribeToEvents(copyCommand);
            _copyCommands.Add(copyCommand);
            _lastCopyCommand = copyCommand;
        }

        #endregion // Public

        #region Private

        private void ProcessCommandFinished(object sender)
        {
            // Reference comparison with the most recently added command; finishes from any other
            // command are ignored here.
            if (sender == _lastCopyCommand)
            {
                TimeSpan totalElapsed = DateTime.Now - _commandStarted;
                // Ticks as double make each percentage a floating-point division: 4 s copying out
                // of 10 s elapsed gives 100 × 40,000,000 / 100,000,000 = 40.
                double totalElapsedTicks = totalElapsed.Ticks;
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY, String.Format("TOTAL TIME {0}", totalElapsed));
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY, String.Format("Time spent checking existence of source: {0} ({1}%)", _totalCheckSource, (100 * _totalCheckSource.Ticks) / totalElapsedTicks));
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY, String.Format("Time spent checking existence of target: {0} ({1}%)", _totalTargetExists, (100 * _totalTargetExists.Ticks) / totalElapsedTicks));
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY, String.Format("Time spent getting target size: {0} ({1}%)", _totalTargetSize, (100 * _totalTargetSize.Ticks) / totalElapsedTicks));
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY, String.Format("Time spent creating folder structure: {0} ({1}%)", _totalCreateFolders, (100 * _totalCreateFolders.Ticks) / totalElapsedTicks));
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY, String.Format("Time spent copying files: {0} ({1}%)", _totalCopyTime, (100 * _totalCopyTime.Ticks) / totalElapsedTicks));
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY, String.Format("Time spent waiting for copy task to start: {0} ({1}%)", _totalTaskStart, (100 * _totalTaskStart.Ticks) / totalElapsedTicks));
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY, String.Format("Time spent Moving files: {0} ({1}%)", _totalMoveTime, (100 * _totalMoveTime.Ticks) / totalElapsedTicks));
                // Sum of the seven phase totals; the gap between this and TOTAL TIME is time spent
                // outside any measured phase.
                TimeSpan totalAccounted = _totalCheckSource + _totalTargetExists + _totalTargetSize + _totalCreateFolders + _totalCopyTime + _totalMoveTime + _totalTaskStart;
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY, String.Format("Total time accounted for: {0} ({1}%)", totalAccounted, (100L * totalAccounted.Ticks) / totalElapsedTicks));
            }
        }

        /// <summary>
        /// Each notification either stamps a start time or adds the time since the matching stamp
        /// to that phase's total.
        /// </summary>
        private void OnCopyCommandInstrumentationNotification(object sender, InstrumentationNotificationEventArgs e)
        {
            switch (e.Notifcation)
            {
                case CopyInstrumentationNotifications.CommandStarted:
                    // DateTime.MinValue is the field's default, so only the first CommandStarted
                    // from any command sets the batch start and later ones are ignored.
                    if (_commandStarted == DateTime.MinValue)
                    {
                        _commandStarted = DateTime.Now;
                    }
                    break;
                case CopyInstrumentationNotifications.CommandFinished:
                    ProcessCommandFinished(sender);
                    break;
                case CopyInstrumentationNotifications.CopyStarted:
                    _copyStarted = DateTime.Now;
                    break;
                case CopyInstrumentationNotifications.CopyFinished:
                    _totalCopyTime += DateTime.Now - _copyStarted;
                    break;
                case CopyInstrumentationNotifications.CheckSourceStarted:
                    _sourceExistsStarted = DateTime.Now;
                    break;
                case CopyInstrumentationNotifications.CheckSourceFinished:
                    _totalCheckSource += DateTime.Now - _sourceExistsStarted;
                    break;
                case CopyInstrumentationNotifications.CheckTargetStarted:
                    _targetExistsStarted = DateTime.Now;
                    break;
                case CopyInstrumentationNotifications.CheckTargetFinished:
                    _totalTargetExists += DateTime.Now - _targetExistsStarted;
                    break;
                case CopyInstrumentationNotifications.MoveFileStarted:
                    _moveFileStarted = DateTime.Now;
                    break;
                case CopyInstrumentationNotifications.MoveFileFinished:
                    _totalMoveTime += DateTime.Now - _moveFileStarted;
                    break;
                case CopyInstrumentationNotifications.GetTargetSizeStarted:
                    _targetSizeStarted = DateTime.Now;
                    break;
                case CopyInstrumentationNotifications.GetTargetSizeFinished:
                    _totalTargetSize += DateTime.Now - _targetSizeStarted;
                    break;
                case CopyInstrumentationNotifications.CopyTaskCreated:
                    _copyTaskCreated = DateTime.Now;
                    break;
                case CopyInstrumentationNotifications.CopyTaskStarted:
                    // Measures the wait from task creation to task start, not the task's running
                    // time.
                    _totalTaskStart += DateTime.Now - _copyTaskCreated;
                    break;
                case CopyInstrumentationNotifications.CreateFoldersFinished:
                    _totalCreateFolders += DateTime.Now - _createFoldersStart;
                    break;
                case CopyInstrumentationNotifications.CreateFoldersStarted:
                    _createFoldersStart = DateTime.Now;
                    break;
                default:
                    // All sixteen enum members are handled above, so this is reached only for a
                    // value cast from an integer outside the enum.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SubscribeToEvents(CopyCommandEx copyCommand)
        {
            copyCommand.InstrumentationNotification += OnCopyCommandInstrumentationNotification;
        }

        /// <summary>
        /// Detaches the handler so later notifications from that command no longer change the
        /// totals or trigger the report; the command is not removed from the list.
        /// </summary>
        public void UnsubscribeFromEvents(CopyCommandEx copyCommand)
        {
            copyCommand.InstrumentationNotification -= OnCopyCommandInstrumentationNotification;
        }

        #endregion // Private
    }
}
