/*
 * A delete that runs only if a caller-supplied condition holds when the command executes;
 * otherwise it reports Ok and leaves the location in place.
 */
using System;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.Database;

namespace Torrora.Media.Transport.Commands
{
    public class ConditionalDeleteCommand : DeleteCommand
    {
        public ConditionalDeleteCommand(ILocation destination, IMediaRef mediaItemId, DataTransportConnectionManager connectionManager,
                                        bool isReportable, Func<bool> condition)
            : base(destination, mediaItemId, connectionManager, isReportable)
        {
            _condition = condition;
        }

        /// <summary>
        /// Commands built with this overload are not reportable.
        /// </summary>
        public ConditionalDeleteCommand(ILocation destination, IMediaRef mediaItemId,
                                        DataTransportConnectionManager connectionManager, Func<bool> condition)
            : this(destination, mediaItemId, connectionManager, false, condition)
        {
        }

        public override DataTransportStatus Execute()
        {
            var result = new DataTransportStatus(DataTransportStatus.StatusMessage.Ok);
            // The condition is read here at execution time, not at construction, so it sees the
            // state as of this run.
            if (_condition())
            {
                return base.Execute();
            }
            return result;
        }

        readonly Func<Boolean> _condition;
    }
}
