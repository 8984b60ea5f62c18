/*
 * Error code 56, which Utilities.OutlookTranslatorLocation returns when neither side of the
 * contract is the Outlook translator.
 */
namespace iAnywhere.SyncApi.Translators.MSOL.Internal
{
    class InternalError
    {
        internal const int OL_ERR_NotAnOutlookProfile = 56;
    }
}
