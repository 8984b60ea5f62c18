/*
 * Turns sync work into progress ticks and raises progress events through a SyncEventManager. For
 * each command, IncrementTotalProgress adds to the running tick total: a copy command is sized
 * from its source, and any other command adds PercentDataTransfer. For a copy, the tick budgets
 * are written back onto the command's IProgressDefinition, and SetProgressDefintion later loads
 * them as CopyTickRate and CopyTransformTicks. CopyStatusUpdate and TransformStatusUpdate then
 * turn copy and transform callbacks into increments measured against those budgets. Once
 * CancelEvents(true) is set, every status method sends a Cancel update instead of its normal one.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;
using System;

namespace Torrora.Media.CommandRunner
{
    public class ProgressDataEventManager : ISyncEventClient
    {
        // that divides into 6 MB evenly
        private const int BufferClusters = 192;
        // that divides into 12 MB evenly
        private const int SegmentClusters = 384;

        private SyncEventManager _syncEventManager;
        /// <summary>
        /// These counters hold the last absolute tick counts that were reported, so later events
        /// can send only the difference.
        /// </summary>
        private int _previousCopyProgressTicks;
        private int _previousTransformProgressTicks;
        /// <summary>
        /// Running sum of the buffer sizes reported during the current transcoded copy.
        /// SetProgressDefintion sets it back to zero.
        /// </summary>
        private long _bufferTotal;
        private bool _isCancelled;

        /// <summary>
        /// Only copy events whose CopyState equals this value produce a progress update.
        /// </summary>
        public CopyEventArgs.CopyType CopyEventsToFilter;

        /// <summary>
        /// The two percentages must pass the same checks as SetProgressRatio. The tick total starts
        /// at zero, and the copy budgets stay at 0 until SetProgressDefintion is called.
        /// </summary>
        public ProgressDataEventManager(int percentDataTransfer, int transformPercent, SyncEventManager syncEventManager)
        {
            ValidateProgressRatio(percentDataTransfer, transformPercent);

            PercentDataTransfer = percentDataTransfer;
            PercentTransform = transformPercent;

            TotalProgressTicks = 0;
            _syncEventManager = syncEventManager;
        }

        public int PercentDataTransfer { get; private set; }
        public int PercentTransform { get; private set; }
        /// <summary>
        /// The tick total keeps growing across commands until ResetFileTicks or a direct set puts
        /// it back.
        /// </summary>
        public int TotalProgressTicks { get; set; }
        public int CopyTickRate { get; set; }
        public int CopyTransformTicks { get; set; }

        public void SetProgressRatio(int percentDataTransfer, int percentTransform)
        {
            ValidateProgressRatio(percentDataTransfer, percentTransform);

            PercentDataTransfer = percentDataTransfer;
            PercentTransform = percentTransform;
        }

        /// <summary>
        /// Each percentage must lie in the range 0 to 100, and together they may not exceed 100.
        /// For example, 60 and 30 pass, but 60 and 50 fail the sum check.
        /// </summary>
        private static void ValidateProgressRatio(int percentDataTransfer, int percentTransform)
        {
            Validate.ParamWithinRange(percentDataTransfer, 0, 100, "percentDataTransfer");
            Validate.ParamWithinRange(percentTransform, 0, 100, "transformPercent");

            Validate.AssertIsTrue<ArgumentException>(percentDataTransfer + percentTransform <= 100);
        }

        public void RegisterEventManager(SyncEventManager eventManager)
        {
            _syncEventManager = eventManager;
        }

        public void ResetFileTicks()
        {
            TotalProgressTicks = 0;
        }

        /// <summary>
        /// This copies the values that IncrementCopyProgress wrote onto the same object, so the
        /// split it computed only takes effect when this call comes after it. It also clears the
        /// per-file delta state.
        /// </summary>
        public void SetProgressDefintion(IProgressDefinition progressDefinition)
        {
            CopyEventsToFilter = progressDefinition.ProgressType;
            CopyTickRate = progressDefinition.ProgressTicks;
            CopyTransformTicks = progressDefinition.TransformTicks;
            _previousCopyProgressTicks = 0;
            _previousTransformProgressTicks = 0;
            _bufferTotal = 0;
        }

        /// <summary>
        /// The type check also matches subclasses of CopyCommand. Every other command adds a flat
        /// PercentDataTransfer ticks: with 50, three deletes add 150.
        /// </summary>
        public void IncrementTotalProgress(ReportingStatus reportingStatus, IDataCommand dataCommand)
        {
            if (reportingStatus == ReportingStatus.Off)
            {
                return;
            }
            if (dataCommand is CopyCommand)
            {
                IncrementCopyProgress(reportingStatus, dataCommand);
            }
            else
            {
                TotalProgressTicks += PercentDataTransfer;
            }
        }

        /// <summary>
        /// Nothing is counted if the command does not implement IProgressDefinition. If LocationA
        /// is neither a FileLocation nor a StreamLocation, zero ticks are added, but the switch
        /// below still sets ProgressTicks.
        /// </summary>
        public void IncrementCopyProgress(ReportingStatus reportingStatus, IDataCommand dataCommand)
        {
            if (reportingStatus == ReportingStatus.Off)
            {
                return;
            }
            var progressTicks = 0;
            var progressDefintion = dataCommand as IProgressDefinition;
            if (progressDefintion == null)
            {
                return;
            }
            if (dataCommand.LocationA is FileLocation)
            {
                // For a plain file location the size used is the file's byte size.
                long fileLengthInBytes;
                ((FilePath)((IFileLocation)dataCommand.LocationA).FilePath).TryGetFileSizeInBytes(FileInfoRefreshPolicy.UseExistingInfo, out fileLengthInBytes);
                progressTicks = DetermineTicks(fileLengthInBytes, progressDefintion.ProgressType);
            }
            // A transformable stream is sized from its file on disk. A plain stream is sized from
            // its StreamBuilder's TotalLength and gets no transform ticks.
            if (dataCommand.LocationA is StreamLocation)
            {
                if (dataCommand.LocationA.IsTransformable)
                {
                    long fileSizeInBytes;
                    ((FilePath)((IFileLocation)dataCommand.LocationA).FilePath).TryGetFileSizeInBytes(FileInfoRefreshPolicy.UseExistingInfo, out fileSizeInBytes);
                    progressTicks = DetermineTicks(fileSizeInBytes, progressDefintion.ProgressType);

                    // Integer math splits the ticks. For example, 384 ticks at PercentTransform 25
                    // gives 96 transform ticks and 288 regular ticks, and the rounding loss falls
                    // on the regular share.
                    var transformTicks = (((progressTicks * PercentTransform) / 100));
                    var regularTicks = progressTicks - transformTicks;

                    progressDefintion.TransformTicks = transformTicks;
                    progressDefintion.ProgressTicks = regularTicks;
                }
                else
                {
                    progressTicks = DetermineTicks(((StreamLocation)dataCommand.LocationA).StreamBuilder.TotalLength, progressDefintion.ProgressType);
                    progressDefintion.TransformTicks = 0;
                }
            }

            TotalProgressTicks += progressTicks;

            // This rewrites ProgressTicks by copy type. A Buffer copy of a non-transformable
            // source is fixed at 192. A Segment copy is fixed at 384, even when it was split
            // above. A Position copy gets the whole computed count, transform share included.
            switch (progressDefintion.ProgressType)
            {
                case CopyEventArgs.CopyType.Buffer:
                    if (!dataCommand.LocationA.IsTransformable)
                    {
                        progressDefintion.ProgressTicks = BufferClusters;
                    }
                    break;
                case CopyEventArgs.CopyType.Segment:
                    progressDefintion.ProgressTicks = SegmentClusters;
                    break;
                case CopyEventArgs.CopyType.Position:
                    progressDefintion.ProgressTicks = progressTicks;
                    break;
            }
        }

        /// <summary>
        /// Buffer and Segment sizes round up to whole 6 MB or 12 MB chunks, each worth a fixed
        /// number of clusters. Any other type counts one tick per 32,768 bytes, rounded up. For
        /// example, 10,000,000 bytes gives 2×192=384 ticks for Buffer, 1×384=384 ticks for Segment,
        /// and ceil(305.18)=306 ticks for Position. A size of 0 gives 0 ticks.
        /// </summary>
        private int DetermineTicks(long size, CopyEventArgs.CopyType copyType)
        {
            if (copyType == CopyEventArgs.CopyType.Buffer)
            {
                // 6 MB divided evenly by ticks (192"BufferClusters") = 32,768
                var bufferToTick = (int)Math.Ceiling(size / (decimal)6291456);
                return bufferToTick * BufferClusters;
            }
            if (copyType == CopyEventArgs.CopyType.Segment)
            {
                // 12 MB divided evenly by ticks (384"SegmentClusters") = 32,768
                var segmentToTick = (int)Math.Ceiling(size / (decimal)12582912);
                return segmentToTick * SegmentClusters;
            }

            return (int)Math.Ceiling(size / (decimal)32768);
        }

        /// <summary>
        /// The copy check runs first, so copy-type commands return false and leave the out value as
        /// In. Move maps to Move, Delete maps to Delete, and every other type maps to SyncComplete.
        /// </summary>
        internal bool IsNonCopyCommand(out FileSyncStatusEventArgs.Operation fileSyncOperation, IDataCommand command)
        {
            fileSyncOperation = FileSyncStatusEventArgs.Operation.In;
            if ((command.GetType() == typeof(CopyCommand)
                 || typeof(CopyCommand).IsAssignableFrom(command.GetType())))
            {
                return false; //this is not a nonCopy event/command
            }

            if (command.GetType() == typeof(MoveCommand)
                || typeof(MoveCommand).IsAssignableFrom(command.GetType()))
            {
                fileSyncOperation = FileSyncStatusEventArgs.Operation.Move;
            }

            else if (command.GetType() == typeof(DeleteCommand)
                     || typeof(DeleteCommand).IsAssignableFrom(command.GetType()))
            {
                fileSyncOperation = FileSyncStatusEventArgs.Operation.Delete;
            }

            else
            {
                fileSyncOperation = FileSyncStatusEventArgs.Operation.SyncComplete;
            }

            return true;
        }

        /// <summary>
        /// The increment sent here is PercentDataTransfer, the same amount IncrementTotalProgress
        /// adds for a non-copy command.
        /// </summary>
        public void FireProcessingNonCopyCommandEvent(ReportingStatus reportingStatus, IDataCommand command, FileSyncStatusEventArgs.Operation operation)
        {
            NonCopyStatusUpdate(command.LocationA.FriendlyName, TotalProgressTicks, PercentDataTransfer, DataTransportStatus.StatusMessage.ProcessingNonCopyCommand, operation);
        }

        /// <summary>
        /// The end-of-list event sends the current total with a zero increment and an empty file
        /// name.
        /// </summary>
        public void FireCommandListCompleteEvent(ReportingStatus reportingStatus, DataTransportStatus.StatusMessage completedMessage)
        {
            NonCopyStatusUpdate(string.Empty, TotalProgressTicks, 0, completedMessage, FileSyncStatusEventArgs.Operation.SyncComplete);
        }

        /// <summary>
        /// While cancelled, each callback sends a Cancel update instead of progress.
        /// </summary>
        public void CopyStatusUpdate(object e, CopyEventArgs args)
        {
            if(_isCancelled)
            {
                SyncCancelledStatusUpdate();
                return;
            }

            var fileSyncStatus = new FileSyncStatusEventArgs();

            if ((args.CopyState == CopyEventsToFilter))
            {
                // A zero transform budget means the copy is not being transcoded, so the regular
                // path is used.
                if (CopyTransformTicks == 0)
                {
                    CalculateRegularCopyFileSyncStatus(args, fileSyncStatus);
                }
                else
                {
                    CalculateTranscodeCopyFileSyncStatus(args, fileSyncStatus);
                }

                _syncEventManager.RaiseTransferStatusUpdated(fileSyncStatus);
            }
        }

        /// <summary>
        /// Every matching event reports the full CopyTickRate as its increment, so each event
        /// stands for one tick-rate unit.
        /// </summary>
        private void CalculateRegularCopyFileSyncStatus(CopyEventArgs args, FileSyncStatusEventArgs fileSyncStatus)
        {
            fileSyncStatus.CurrentOperation = FileSyncStatusEventArgs.Operation.In;
            fileSyncStatus.FileName = (args.FilePath ?? "");
            fileSyncStatus.DataTransportStatus = new DataTransportStatus(DataTransportStatus.StatusMessage.Success);
            fileSyncStatus.TotalProgressTicks = TotalProgressTicks;
            fileSyncStatus.CurrentProgressIncrement = CopyTickRate;
        }

        private void CalculateTranscodeCopyFileSyncStatus(CopyEventArgs args, FileSyncStatusEventArgs fileSyncStatus)
        {
            // Each buffer event carries the size of one chunk, so the sizes are summed; negative
            // deltas are clamped to zero.
            _bufferTotal += args.CurrentPosition;
            // Progress is the summed buffer sizes over TotalLength, scaled to CopyTickRate. For
            // example, a rate of 288 with half the bytes done gives 144 ticks, and with 96 already
            // sent the increment is 48. A TotalLength of 0 makes the decimal division throw.
            decimal decimalRatio = _bufferTotal / (decimal)args.TotalLength;
            var currentProgressTicks = (int)Math.Floor(CopyTickRate * decimalRatio);
            var deltaProgressTicks = currentProgressTicks - _previousCopyProgressTicks;
            deltaProgressTicks = deltaProgressTicks < 0 ? 0 : deltaProgressTicks;

            fileSyncStatus.CurrentOperation = FileSyncStatusEventArgs.Operation.In;
            fileSyncStatus.FileName = (args.FilePath ?? "");
            fileSyncStatus.DataTransportStatus = new DataTransportStatus(DataTransportStatus.StatusMessage.Success);
            fileSyncStatus.TotalProgressTicks = TotalProgressTicks;
            fileSyncStatus.CurrentProgressIncrement = deltaProgressTicks;

            _previousCopyProgressTicks = currentProgressTicks;
        }

        /// <summary>
        /// The reported percentage is clamped at 0, and the operation stays Conversion until the
        /// percentage reaches 100.
        /// </summary>
        public void TransformStatusUpdate(int transformPercentComplete, int timeRemaining, string filePath)
        {
            if (_isCancelled)
            {
                SyncCancelledStatusUpdate();
                return;
            }
            
            var e = new FileSyncStatusEventArgs();

            e.TranscodeProgress = transformPercentComplete > 0 ? transformPercentComplete : 0;
            e.TranscodeTimeRemaining = timeRemaining;

            if (transformPercentComplete < 100)
            {
                e.CurrentOperation = FileSyncStatusEventArgs.Operation.Conversion;
            }
            else
            {
                e.CurrentOperation = FileSyncStatusEventArgs.Operation.In;
            }
            
            e.FileName = filePath;
            e.DataTransportStatus = new DataTransportStatus(DataTransportStatus.StatusMessage.Success);
            e.TotalProgressTicks = TotalProgressTicks;

            // The multiply comes before the divide. For example, 96 transform ticks at 50% gives
            // 48, and with 40 already sent the increment is 8.
            var currentProgressTicks = CopyTransformTicks * transformPercentComplete / 100;
            var delta = currentProgressTicks - _previousTransformProgressTicks;
            e.CurrentProgressIncrement = delta < 0 ? 0 : delta;

            _previousTransformProgressTicks = currentProgressTicks;

            _syncEventManager.RaiseTransferStatusUpdated(e);
        }
        
        /// <summary>
        /// The caller supplies the totals directly, so this method does not read or change
        /// TotalProgressTicks.
        /// </summary>
        public void NonCopyStatusUpdate(string sourcePath, int totalProgressTicks, int progressIncrement, DataTransportStatus.StatusMessage statusMessage, FileSyncStatusEventArgs.Operation operation)
        {
            if (_isCancelled)
            {
                SyncCancelledStatusUpdate();
                return;
            }

            var fileSyncStatus = new FileSyncStatusEventArgs
                                     {
                                         FileName = sourcePath,
                                         CurrentOperation = operation,
                                         TotalProgressTicks = totalProgressTicks,
                                         CurrentProgressIncrement = progressIncrement,
                                         DataTransportStatus = new DataTransportStatus(statusMessage)
                                     };
            _syncEventManager.RaiseTransferStatusUpdated(fileSyncStatus);
        }

        /// <summary>
        /// This does not check the cancel flag, so it can be called directly. It reports zero ticks
        /// with a Cancel status and the SyncComplete operation.
        /// </summary>
        public void SyncCancelledStatusUpdate()
        {
            var fileSyncStatus = new FileSyncStatusEventArgs
                                     {
                                         FileName = string.Empty,
                                         CurrentOperation = FileSyncStatusEventArgs.Operation.SyncComplete,
                                         TotalProgressTicks = 0,
                                         CurrentProgressIncrement = 0,
                                         DataTransportStatus = new DataTransportStatus(DataTransportStatus.StatusMessage.Cancel)
                                     };
            _syncEventManager.RaiseTransferStatusUpdated(fileSyncStatus);
        }

        /// <summary>
        /// Passing false turns normal reporting back on.
        /// </summary>
        public void CancelEvents(bool isCancelled)
        {
            _isCancelled = isCancelled;
        }
    }
}
