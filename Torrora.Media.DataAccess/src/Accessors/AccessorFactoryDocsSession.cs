/*
 * Builds the data accessor for the documents session by asking DataAccessFactory for
 * MediaSessionInfo storage under InfoType.DocsSession at the configured path, then wrapping that
 * storage in a DocsSessionDataAccess.
 */
using Torrora.Media.DataAccess.Transport;

namespace Torrora.Media.DataAccess.Accessors
{
    public class AccessorFactoryDocsSession
    {
        #region Fields

        private readonly AccessorFilePaths _accessorFilePaths;

        #endregion

        #region Constructors and Destructors

        public AccessorFactoryDocsSession(AccessorFilePaths accessorFilePaths)
        {
            _accessorFilePaths = accessorFilePaths;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Each call fetches storage again and returns a new accessor, so separate calls never
        /// share an instance.
        /// </summary>
        public DocsSessionDataAccess GetDocsSessionDataAccess()
        {
            var docsSessionApi = DataAccessFactory.GetDataAccess<MediaSessionInfo>(InfoType.DocsSession, _accessorFilePaths.DocsSessionFilePath.ToString());
            return new DocsSessionDataAccess(docsSessionApi);
        }

        #endregion
    }
}
