/*
 * Ties a SynchEngine to a disposable token: disposing it passes the token to ReleaseAccessToken,
 * then clears Engine to null.
 */
using System;

namespace CalneVio.DataSync.PiSynchFacade
{
    public class SynchEngineAccessToken : IDisposable
    {
        public SynchEngine Engine { get; private set; }

        public SynchEngineAccessToken(SynchEngine engine)
        {
            Engine = engine;
        }

        public void Dispose()
        {
            Engine.ReleaseAccessToken(this);
            Engine = null;
        }
    }
}
