/*
 * Holds the extension added to per-category temporary file names.
 */
namespace CalneVio.Services.QNXDevice.BackupRestore
{
    public class Constants
    {
        public static readonly string backupCatFileExtension = ".tar";
    }
}
