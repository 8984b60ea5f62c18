/*
 * Validation errors as single bits, combined with OR and cleared with AND NOT; the alias names
 * reuse existing values.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public enum BackupOptionsValidate
    {
        NO_ERROR = 0x00,
        NO_PASSWORD = 0x01,
        PASSWORD_NOT_MATCH = 0x02,
        FILENAME_NOT_EXISTED = 0x04,
        CONTAINS_ILLEGAL_CHAR = 0x08,
        // Names the callers use.
        FILENAME_INVALID = CONTAINS_ILLEGAL_CHAR,
        PASSWORD_NO_MATCH = PASSWORD_NOT_MATCH,
    }
}
