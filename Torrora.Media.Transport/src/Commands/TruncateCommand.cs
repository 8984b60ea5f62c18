using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Transport.Commands
{
    public class TruncateCommand : DataCommand
    {
        #region Member Variables

        private readonly IFileLocation _fileLocation;

        #endregion

        #region Constructors / Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileLocation">The location of the file to truncate.</param>
        /// <param name="mediaItemId">Identifier of the MediaItem who owns the file.</param>
        /// <param name="connectionManager">The current data transport connection manager.</param>
        public TruncateCommand(IFileLocation fileLocation, IMediaRef mediaItemId, DataTransportConnectionManager connectionManager)
            : base(mediaItemId, connectionManager)
        {
            _fileLocation = fileLocation;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The only location of interest for a truncate command.
        /// </summary>
        public override ILocation LocationA
        {
            get { return _fileLocation; }
        }

        /// <summary>
        /// The same location as LocationA for a truncate command.
        /// </summary>
        public override ILocation LocationB
        {
            // Returns the same location as LocationA, since a truncate both reads and writes one
            // file.
            get { return _fileLocation; }
        }


        #endregion

        #region Methods

        /// <inheritdoc />
        public override DataTransportStatus Execute()
        {
            return CommandHelper.TruncateFile(_fileLocation);
        }
        #endregion
    }
}
