using System;
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Translators.Google
{
    /// <summary>
    /// Provides the Google translator
    /// </summary>
    [Guid("85337F5F-CBD5-4422-BA79-FC2DE3AE4E0E")]
    public class GoogleTrans : IGoogleTrans
    {
        public GoogleTrans()
        {
        }

        /// <summary>
        /// Creates the archive
        /// </summary>
        /// <param name="nArchiveType">The archive type</param>
        /// <returns>The archive object</returns>
        public GoogleBaseArchive CreateArchive(int nArchiveType)
        {
            GoogleBaseArchive archive = null;
            try
            {
                // Any exception thrown while building the archive is swallowed, so a COM caller
                // always gets null rather than an error and must null-check the result.
                archive = InitializeArchive(nArchiveType);
            }
            catch (Exception)
            {
                archive = null;
            }
            return archive;
        }

        /// <summary>
        /// Initializes the archive class
        /// </summary>
        /// <param name="nArchiveType">The archive type</param>
        /// <returns>An initialized archive class</returns>
        private GoogleBaseArchive InitializeArchive(int nArchiveType)
        {
            switch (nArchiveType)
            {
                // Archive type 1 maps to contacts and 2 to calendar; these codes are what COM
                // callers pass.
                case 1:
                    return new GoogleContactArchive();
                case 2:
                    return new GoogleCalendarArchive();
                // Unknown type codes return null without throwing, the same result as a failed
                // construction.
                default:
                    return null;
            }
        }
    }
}
