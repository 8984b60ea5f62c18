using CalneVio.Services;
using CalneVio.BackupRestore.Resources;
using CalneVio.Common.Log;

namespace CalneVio.BackupRestore.Model
{
    /// <summary>
    /// Used to give context to errors
    /// </summary>
    public enum ErrorFormatContext
    {
        /// <summary>
        /// Which operation an error came from, so its message fits that context.
        /// </summary>
        Backup,
        Restore,
        Switch
    };
}
