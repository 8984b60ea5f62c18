/*
 * Decryption results for a restore: no error, missing password, or wrong password.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public enum RestoreDecryptionError
    {
        NO_ERROR,
        NO_PASSWORD,
        PASSWORD_WRONG,
    }
}
