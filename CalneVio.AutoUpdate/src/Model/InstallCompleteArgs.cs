/*
 * Carries a single flag telling whether an installation finished with an error.
 */
namespace CalneVio.AutoUpdate.Model
{
    public struct InstallCompleteArgs
    {
        public bool ErrorOccured;

        public InstallCompleteArgs(bool errorOccured)
        {
            ErrorOccured = errorOccured;
        }
    }
}
