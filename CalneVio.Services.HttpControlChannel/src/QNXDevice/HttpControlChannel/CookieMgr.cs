using System.Net;

namespace CalneVio.Services.QNXDevice.HttpControlChannel
{
    public class CookieMgr
    {
        private CookieCollection _cookies;

        public CookieMgr()
        {
            _cookies = null;
        }

        public CookieCollection GetCookies()
        {
            return _cookies;
        }

        public void ClearCookies(bool keepAuthCookie)
        {
            if (_cookies != null)
            {
                if (keepAuthCookie)
                {
                    // then save away the authentication cookie, and clear the rest
                    Cookie authCookie = _cookies["dtmauth"];
                    // A new collection is built, so the held cookies are replaced, not mutated in
                    // place; only the auth cookie survives.
                    _cookies = new CookieCollection();
                    if (authCookie != null)
                    {
                        _cookies.Add(authCookie);
                    }
                }
                else
                {
                    // Dropping to null makes GetCookies return null until a response with cookies
                    // arrives.
                    _cookies = null;
                }
            }
        }

        /*
         * If a response comes back from a device with cookies, they replace
         * the cookies we hold.
         */
        public void UpdateCookies(System.Net.HttpWebResponse response, bool reset)
        {
            // A response with no cookies leaves the held set untouched, so the session persists;
            // the reset flag is not used.
            if (response.Cookies.Count > 0)
            {
                _cookies = response.Cookies;
            }
        }

        /// <summary>
        /// As UpdateCookies(response, reset); the cookies held are those of the one tablet host.
        /// </summary>
        public void UpdateCookies(System.Net.HttpWebResponse response, bool reset, string host)
        {
            UpdateCookies(response, reset);
        }
    }
}
