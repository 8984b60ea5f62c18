/*
 * Delegate types for callbacks between the app management view models, carrying application or
 * info view models, an app id, pending actions, or memory bar update values.
 */
using System.Collections.Generic;

namespace CalneVio.AppManagement.ViewModel
{
    public delegate void GetAppInfo(ApplicationViewModel appViewModel, AppInfoViewModel infoViewModel);
    public delegate void UpdateSelection(string appID);
    public delegate void DoAction(ApplicationViewModel appViewModel);
    public delegate void UpdatePendingActions(Dictionary<string, ApplicationViewModel> appInfoDictionary);
    public delegate void UpdateMemoryBar(bool systemUpdate, uint afterSync);
}
