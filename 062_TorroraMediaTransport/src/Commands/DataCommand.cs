using System.Diagnostics;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Media.Database;

namespace Torrora.Media.Transport.Commands
{
    /// <summary>
    /// Base for device sync commands; each instance gets a fresh GUID id and shares the connection
    /// manager's CommandHelper.
    /// </summary>
    public abstract class DataCommand : DisposableBase, IDataCommand
    {
        public abstract DataTransportStatus Execute();

        protected readonly string _id;

        protected readonly IMediaRef _mediaItemId;

        protected DataCommand(IMediaRef mediaItemId, DataTransportConnectionManager connectionManager)
        {
            _mediaItemId = mediaItemId;
            _id = System.Guid.NewGuid().ToString();
            // Only asserted in debug builds; a null manager still throws on the next line in
            // release.
            Debug.Assert(connectionManager != null);
            CommandHelper = connectionManager.CommandHelper;
            // Commands are reportable unless a subclass or caller switches it off.
            IsReportable = true;
        }

        public IMediaRef MediaItemId
        {
            get { return _mediaItemId; }
        }

        public string Id
        {
            get { return _id; }
        }

        public CommandHelper CommandHelper { get; private set; }

        public bool IsReportable { get; protected set; }

        public abstract ILocation LocationA { get; }

        public abstract ILocation LocationB { get; }
    }
}
