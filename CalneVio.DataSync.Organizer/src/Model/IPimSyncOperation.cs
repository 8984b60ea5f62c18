/*
 * Sync operation contract: subscribe to and unsubscribe from engine events, and execute a profile
 * using an access token.
 */
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.Model
{
    public interface IPimSyncOperation
    {
        void SubscribeToEvents(SynchEngine engine);
        void UnsubscribeFromEvents(SynchEngine engine);
        void Execute(SynchEngineAccessToken syncEngineToken, SynchProfile profile, SynchEngine engine);
    }
}
