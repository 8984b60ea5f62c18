/*
 * File name of the loader executable, with no directory part.
 */
namespace CalneVio.Common.Constants
{
    public static class LoaderConstants
    {
        public const string LoaderExe = "Loader.exe";
    }
}
