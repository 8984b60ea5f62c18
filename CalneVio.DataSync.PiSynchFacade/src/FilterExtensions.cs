using System.Collections.Generic;
using iAnywhere.SyncApi.Translators.MSOL;
using iAnywhere.SyncApi.Contracts;
using System.Windows.Forms;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.PiSynchFacade
{
    internal static class FilterExtensions
    {
        /// <summary>
        /// Returns true only when the stored value actually changed, letting callers skip saving an
        /// unchanged filter; an equal existing value is left alone and returns false.
        /// </summary>
        internal static bool SetCustomProperty(this Filter filter, string propName, string value)
        {
            if (filter.CustomFilterProperties.ContainsKey(propName))
            {
                if (filter.CustomFilterProperties[propName] == value)
                {
                    // nothing to do...it's already the right value
                    return false;
                }
                else
                {
                    // we have to Remove the current stale property in order to add the correct one
                    filter.CustomFilterProperties.Remove(propName);
                }
            }
            // else, it was never set, so add it
            filter.CustomFilterProperties[propName] = value;
            return true;    // we changed something
        }
    }
}
