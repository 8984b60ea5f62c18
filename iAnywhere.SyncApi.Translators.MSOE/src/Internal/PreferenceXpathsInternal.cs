/*
 * Declares an empty public class in the Internal namespace, with no members or state.
 */
using iAnywhere.SyncApi.Translators.MSOE;

namespace iAnywhere.SyncApi.Translators.MSOE.Internal {
    public class PreferenceXpathsInternal {
    }
}
