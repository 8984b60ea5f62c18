/*
 * Disposable holder that exposes the sync engine access token.
 */
using System;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.Model
{
    public interface ISyncEngineToken : IDisposable
    {
        SynchEngineAccessToken AccessToken
        {
            get;
        }
    }
}
