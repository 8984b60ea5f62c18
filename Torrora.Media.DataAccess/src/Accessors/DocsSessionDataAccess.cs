/*
 * Session accessor for the My Documents library. It hands the given storage and
 * LibraryIdentifier.MyDocuments to the MediaSessionDataAccess base and supplies the default
 * folders for that library.
 */
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Media.DataAccess.Transport;
using Torrora.Media.Common;

namespace Torrora.Media.DataAccess.Accessors
{
    public sealed class DocsSessionDataAccess : MediaSessionDataAccess
    {
        #region Constructors and Destructors

        public DocsSessionDataAccess(IDataAccessApi<MediaSessionInfo> storage)
            : base(storage, LibraryIdentifier.MyDocuments)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Yields the child folders of the special My Documents folder and drops each one whose
        /// IsEmpty is true.
        /// </summary>
        protected override IEnumerable<IFolderPath> DefaultFolders
        {
            get
            {
                return SpecialFolders.MyDocuments.GetChildFolders().Where(x => !x.IsEmpty);
            }
        }

        #endregion
    }
}
