/*
 * Lists Outlook profile names by running an MSOLGeneralProvider query as a task on the given
 * engine, then returning the list that task assigned, or null if it assigned nothing.
 */
using System.Collections.Generic;
using iAnywhere.SyncApi.Translators.MSOL;

public static class OutlookUtility
{
    public static List<string> GetOutlookProfiles(CalneVio.DataSync.PiSynchFacade.SynchEngine engine)
    {
        List<string> availableOutlookProfiles = null;
        engine.EnqueueTaskSynchronous(() =>
            {
                var outlookUtility = new MSOLGeneralProvider();
                availableOutlookProfiles = outlookUtility.GetOutlookProfiles();
            }
        );
        return availableOutlookProfiles;
    }
}
