/*
 * Relays progress through one eagerly created instance: RaiseEvent passes a description and
 * percentage synchronously, on the caller's thread, to every handler subscribed to
 * OnProgressHandler.
 */
using System;

namespace CalneVio.CertSync
{
    public delegate void ProgressHandler(string description, int perecent);

    public class ProgressHelper
    {
        private ProgressHelper() 
		{}
        static readonly ProgressHelper m_instance = new ProgressHelper();
        public static ProgressHelper Instance
        {
            get
            {
                return m_instance;
            }
        }

        protected ProgressHandler _progressHandler = null;

        public event ProgressHandler OnProgressHandler;

        public void RaiseEvent(String description, int perecent)
        {
            // Copying to a local keeps an unsubscribe between the check and the call from leaving
            // a null delegate.
            ProgressHandler handler = OnProgressHandler;
            if (handler != null)
            {
                handler(description, perecent);
            }
        }
    }
}
