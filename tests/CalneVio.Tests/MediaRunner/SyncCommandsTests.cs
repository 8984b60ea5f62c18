/*
 * Drives SyncCommands through queued FileCommand objects that append their names to a shared log
 * and return a fixed status, while a SyncEventManager collects every status event raised during
 * the run. The constructor registers one event manager with both the progress manager and
 * SyncCommands, so stage completions and per-command events all land in _events. Each test queues
 * commands into the stage lists, calls ExecuteCommands with a Drive that reports itself ready with
 * space, and then checks the run order, the returned status, the events and the SyncResult. xUnit
 * makes a new instance for each test, so the log, the events and the queues start empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;
using Xunit;
using StatusMessage = Torrora.Media.Transport.DataTransportStatus.StatusMessage;

namespace CalneVio.Tests.MediaRunner
{
    public class SyncCommandsTests
    {
        // A file command on the device drive (the real ones write through kernel32): it logs its run and answers a status.
        private class FileCommand : DataCommand
        {
            /// <summary>
            /// Shared by every FileCommand: the base constructor takes a connection manager, but
            /// Execute here does not use it.
            /// </summary>
            private static readonly DataTransportConnectionManager Connection = new DataTransportConnectionManager();
            private readonly FileLocation _file;
            private readonly StatusMessage _answer;
            private readonly List<string> _log;
            public Action OnExecute;

            public FileCommand(string name, List<string> log, StatusMessage answer = StatusMessage.Ok)
                : base((IMediaRef)null, Connection)
            {
                // The path points into the temp folder and the file is never created. It only
                // gives the run a file name to log and report.
                _file = new FileLocation(new FilePath(Path.Combine(Path.GetTempPath(), name + ".mp3")));
                _log = log;
                _answer = answer;
            }

            public override ILocation LocationA { get { return _file; } }
            public override ILocation LocationB { get { return _file; } }

            public override DataTransportStatus Execute()
            {
                // Records the name without its extension, so tests compare against "one", "finish"
                // and so on.
                _log.Add(Path.GetFileNameWithoutExtension(_file.FilePath.FileName));
                // Lets a test act mid-run, such as cancelling the sync from inside a command.
                if (OnExecute != null) OnExecute();
                return new DataTransportStatus(_answer);
            }
        }

        private class Drive : IDriveInfo
        {
            public event EventHandler DriveInfoChanged { add { } remove { } }
            public IDriveSpaceInfo Space { get { return null; } }
            /// <summary>
            /// 1 GiB free of a 2 GiB capacity, with nothing reserved.
            /// </summary>
            public long FreeSpace { get { return 1L << 30; } }
            public long Capacity { get { return 2L << 30; } }
            public long ReservedSpace { get { return 0; } }
            public IMediaPaths MediaPaths { get { return null; } }
            public IFolderPath RootFolderPathForMedia { get { return null; } }
            public bool IsReady { get { return true; } }
            public void UpdateDriveInfo(SpaceNotifyPolicy policy) { }
            public void EnableDriveSpaceWatcher(bool isEnable) { }
        }

        private readonly List<string> _log = new List<string>();
        private readonly List<FileSyncStatusEventArgs> _events = new List<FileSyncStatusEventArgs>();
        private readonly SyncCommands _commands;
        private readonly SyncResult _result = new SyncResult();

        public SyncCommandsTests()
        {
            var events = new SyncEventManager();
            // The handler is attached before the manager is handed over, so no event raised during
            // a run is missed.
            events.TransferStatusUpdated += (sender, e) => _events.Add(e);
            _commands = new SyncCommands(new ProgressDataEventManager(100, 0, events));
            _commands.RegisterEventManager(events);
        }

        [Fact]
        public void StagesRunInTheirFixedOrderAndEachListReportsItsCompletion()
        {
            // Commands are queued out of stage order to show that ExecuteCommands, not the
            // queueing order, decides the run order.
            _commands.QueueFinishCommand(new FileCommand("finish", _log));
            _commands.QueueExistingFileCommand(new FileCommand("existing", _log));
            _commands.QueueNewFileCommand(new FileCommand("new", _log));
            _commands.QueuePreparationCommand(new FileCommand("prepare", _log));
            // The true flag puts this command ahead of the preparation command queued before it.
            _commands.QueuePreparationCommand(new FileCommand("first", _log), true);
            // Cleanup answers FileDeleteOk, which counts as success for a cleanup command.
            _commands.QueueCleanupCommand(new FileCommand("cleanup", _log, StatusMessage.FileDeleteOk));

            Assert.Equal(StatusMessage.Ok, _commands.ExecuteCommands(new Drive(), _result).Message);
            Assert.Equal(new[] { "cleanup", "first", "prepare", "new", "existing", "finish" }, _log);
            Assert.Equal(new[] { StatusMessage.CleanupCompleted, StatusMessage.PrepCompleted, StatusMessage.SyncNewFilesCompleted, StatusMessage.SyncExistingFilesCompleted, StatusMessage.FinishCompleted },
                _events.Select(e => e.DataTransportStatus.Message).Where(m => m != StatusMessage.ProcessingNonCopyCommand).ToArray());
            Assert.Equal(0, _result.Count);
        }

        [Fact]
        public void CancelDuringTransferStopsTheRunAndListsTheFilesNotSent()
        {
            // The cancel is set while the first copy runs, so the second copy and the finish
            // command never execute.
            var first = new FileCommand("one", _log) { OnExecute = () => _commands.SetSyncCancelled(SyncCanceledReason.DeviceDisconnected) };
            _commands.QueueNewFileCommand(first);
            _commands.QueueNewFileCommand(new FileCommand("two", _log));
            _commands.QueueFinishCommand(new FileCommand("finish", _log));

            Assert.Equal(StatusMessage.SyncCancelled, _commands.ExecuteCommands(new Drive(), _result).Message);
            Assert.Equal(new[] { "one" }, _log);
            // The skipped copy is reported by file name, with NotTransferred as its reason.
            Assert.Equal("two.mp3", _result.UnTransferredFiles.Single().FilePath.FileName);
            Assert.Equal(MediaItemStatus.NotTransferred, _result.UnTransferredFiles.Single().UntransferredReason);
            // The last event raised announces the cancel.
            Assert.Equal(StatusMessage.Cancel, _events.Last().DataTransportStatus.Message);
        }

        [Fact]
        public void CancelRunsTheQueuedCancelCommands()
        {
            _commands.QueueNewFileCommand(new FileCommand("one", _log) { OnExecute = () => _commands.SetSyncCancelled(SyncCanceledReason.CancelClicked) });
            // A queued cancel command runs once the sync is cancelled, after the command that set
            // the cancel.
            _commands.QueueCancelCommand(new FileCommand("undo", _log));

            Assert.Equal(StatusMessage.SyncCancelled, _commands.ExecuteCommands(new Drive(), _result).Message);
            Assert.Equal(new[] { "one", "undo" }, _log);
        }

        [Fact]
        public void CopyFailuresAreListedAndTheRunGoesOn()
        {
            // A device-full answer from a copy lists the file in UnTransferredFiles with
            // DeviceFull as its reason.
            _commands.QueueNewFileCommand(new FileCommand("full", _log, StatusMessage.UnTransferredFilesDeviceFull));
            // CopyInsufficientSpace lands in SyncErrorFiles instead.
            _commands.QueueNewFileCommand(new FileCommand("nospace", _log, StatusMessage.CopyInsufficientSpace));
            _commands.QueueFinishCommand(new FileCommand("finish", _log, StatusMessage.CopyInsufficientSpace));

            // Neither failure stops the run: all three commands execute and the run still reports
            // Ok.
            Assert.Equal(StatusMessage.Ok, _commands.ExecuteCommands(new Drive(), _result).Message);
            Assert.Equal(3, _log.Count);
            Assert.Equal(MediaItemStatus.DeviceFull, _result.UnTransferredFiles.Single().UntransferredReason);
            // Only copy-reporting lists record a copy failure; the finish list is prep-reporting.
            Assert.Equal(StatusMessage.CopyInsufficientSpace, _result.SyncErrorFiles.Single().SyncErrorReason);
        }

        [Fact]
        public void AFailedCleanupEndsTheWholeRun()
        {
            // FileInUse from a cleanup command is raised as a DataTransportException carrying that
            // status, and the new-file stage never runs.
            _commands.QueueCleanupCommand(new FileCommand("locked", _log, StatusMessage.FileInUse));
            _commands.QueueNewFileCommand(new FileCommand("new", _log));

            var failure = Assert.Throws<DataTransportException>(() => _commands.ExecuteCommands(new Drive(), _result));
            Assert.Equal(StatusMessage.FileInUse, failure.Status.Message);
            Assert.Equal(new[] { "locked" }, _log);
        }

        [Fact]
        public void ResultCombinesMissingAndUnsupportedFiles()
        {
            // Errors and both warnings are derived from the list set here, so no run is needed.
            _result.UnTransferredFiles = new List<UnTransferredFile>
            {
                new UnTransferredFile("a", new FilePath(Path.Combine(Path.GetTempPath(), "a.wma")), MediaItemStatus.DRM),
                new UnTransferredFile("b", new FilePath(Path.Combine(Path.GetTempPath(), "b.mp3")), MediaItemStatus.FileOrDirectoryNotFound),
            };

            // DRM counts as unsupported and FileOrDirectoryNotFound counts as missing, and having
            // both gives the combined error.
            Assert.Equal(SyncError.BothFilenotfoundAndUnsupported, _result.Errors);
            Assert.True(_result.FilesNotFoundWarning && _result.UnsupportedFilesWarning);
        }

        [Fact]
        public void TranscodeProgressIsReportedAsTickIncrements()
        {
            var manager = new ProgressDataEventManager(70, 30, new SyncEventManager());
            Assert.Throws<ArgumentException>(() => manager.SetProgressRatio(70, 40));

            var events = new SyncEventManager();
            events.TransferStatusUpdated += (sender, e) => _events.Add(e);
            manager.RegisterEventManager(events);
            // The file's transfer is worth 96 ticks in all.
            manager.CopyTransformTicks = 96;
            // Each update's increment is the file's ticks times the rise in percent since the last
            // update: 96 × 50% = 48, then 96 × 25% = 24 twice.
            manager.TransformStatusUpdate(50, 10, "clip.avi");
            manager.TransformStatusUpdate(75, 5, "clip.avi");
            manager.TransformStatusUpdate(100, 0, "clip.avi");

            Assert.Equal(new[] { 48, 24, 24 }, _events.Select(e => e.CurrentProgressIncrement));
            // Below 100% the operation is Transcoding, and the update at 100% is reported as
            // Copying.
            Assert.Equal(FileSyncStatusEventArgs.Operation.Transcoding, _events[0].CurrentOperation);
            Assert.Equal(FileSyncStatusEventArgs.Operation.Copying, _events[2].CurrentOperation);
        }
    }
}
