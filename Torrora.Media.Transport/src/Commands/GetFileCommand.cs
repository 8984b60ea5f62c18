using System;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Transport.Commands
{
    public class GetFileCommand : DataCommand
    {
        #region Member Variables

        private Stream _stream;

        private readonly FileLocation _source;
        #endregion

        #region Constructors / Destructors

        /// <summary>
        /// Returns a FileStream for the specified file path.
        /// </summary>
        /// <param name="source">The source file path.</param>
        /// <param name="mediaItemId">Identifier of the MediaItem who owns the file.</param>
        /// <param name="connectionManager">The current data transport connection manager.</param>
        public GetFileCommand(FileLocation source, IMediaRef mediaItemId, DataTransportConnectionManager connectionManager)
            : base(mediaItemId, connectionManager)
        {
            _source = source;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only valid after Execute; the caller then owns the stream and is responsible for
        /// disposing of it.
        /// </summary>
        public Stream Stream
        {
            get
            {
                if (_stream == null)
                {
                    throw new FileNotFoundException("You must call Execute() before accessing the stream.");
                }

                return _stream;
            }
        }

        /// <summary>
        /// The only location of interest for a Get File Command.
        /// </summary>
        public override ILocation LocationA
        {
            get { return _source; }
        }

        /// <summary>
        /// No destination location of interest for a Get File Command.
        /// </summary>
        public override ILocation LocationB
        {
            get { throw new NotSupportedException("There is no LocationB for the GetFile Command.");  }
        }

        #endregion

        #region Methods

        /// <inheritdoc cref="DataCommand" />
        public override DataTransportStatus Execute()
        {
            // DO NOT use CommandHelper.GetFile unless you absolutely need to go through USB transactions.
            if (_source.FilePath.Volume.IsFixed())
            {
                try
                {
                    // Fixed volumes are opened directly, without going through the command helper.
                    _stream = new FileStream(_source.FilePath.ToString(), FileMode.Open, FileAccess.Read);
                }
                catch (IOException ex)
                {
                    throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.SystemIoError), ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.SystemIoError), ex);
                }
            }
            else
            {
                // Other volumes go through the command helper.
                CommandHelper.GetFile(_source, out _stream);
            }

            return new DataTransportStatus(DataTransportStatus.StatusMessage.Ok);
        }
        #endregion
    }
}
