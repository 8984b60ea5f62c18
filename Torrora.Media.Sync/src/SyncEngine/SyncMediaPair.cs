/*
 * The six members take the default values 0 through 5, in the order they are declared.
 */
namespace Torrora.Media.Sync.SyncEngine
{
    public enum SyncMediaPair
    {
        iTunes,
        WMP,
        Documents,
        Videos,
        Pictures,
        FSDS,
    }
}
