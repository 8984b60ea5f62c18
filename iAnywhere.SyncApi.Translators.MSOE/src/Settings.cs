/*
 * Declares an empty public Settings class, with no members, fields or behaviour.
 */
namespace iAnywhere.SyncApi.Translators.MSOE {
    public class Settings {
    }
}
