/*
 * What to do with source files after an import: keep them, delete them, or prompt the user.
 */
namespace CalneVio.Media.ViewModel
{
    public enum DeleteAfterImportOptions
    {
        KeepFiles,
        DeleteFiles,
        AlwaysPrompt
    }
}
