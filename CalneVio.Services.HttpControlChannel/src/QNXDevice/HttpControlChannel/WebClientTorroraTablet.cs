using System;
using System.Collections.Specialized;
using System.Security;
using System.Xml;
using System.IO;
using System.Net;
using System.Text;
using System.Globalization;
using log4net;
using Torrora.Common.Utilities;
using CalneVio.Services.Logging;


namespace CalneVio.Services.QNXDevice.HttpControlChannel
{
    /// <summary>
    /// Implements all command and info required to interact with the Tablet.
    /// Every command goes through <see cref="CalneVio.Services.QNXDevice.HttpControlChannel.WebClientTorroraTablet.SendCommand"/>
    /// which sends a web request to the tablet.
    /// </summary>
    public class WebClientTorroraTablet : IDisposable
    {
        /// <summary>
        /// A simple internal helper class for preventing the logging system from being called
        /// statically.  
        /// </summary>
        /// <remarks>
        /// To understand the motivations behind this, please see the SDK PlatformLogService class and the
        /// GetLogger() method.  You should refer to it if you are creating any sort of static logging system.
        /// </remarks>
        internal static class LogService
        {
            internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.Services.ControlChannelWebClient");
        }

        #region New Members
        public ITorroraTabletOutputStm BackupOutputStream { get; set; }
        public ITorroraTabletInputStm RestoreInputStream { get; set; }

        public void ClearStream()
        {
         BackupOutputStream = null;
         RestoreInputStream = null;
        }
        #endregion New Member
        #region Fields
        private string _host = "";
        private string _login = "";
        private string _password = "";
        private bool _useSSL;
        private int _connectionTimeout;

        private readonly CookieMgr _cookieManager = new CookieMgr();
       
       #endregion Fields
 
       #region Constructors
       /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="host">the hostname or the IP address of the tablet. 
        /// (Seee: <see cref="WebClientTorroraTablet.Host"/>)</param>
        public WebClientTorroraTablet(string host)
        {
            _host = host;
            ConnectionTimeout = RegistryManager.GetQNXConnectionTimeout() * 1000; // converted into milliseconds
            //Get Tablet Debug Level
            SetTabletDebugLevel();
            // Disable Expect 100-Continue
            ServicePointManager.Expect100Continue = false;
        }
        #endregion Constructors
        #region Destructors
        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose() {
        }
        #endregion Destructors

        #region Properties
        /// <summary>
        /// Gets, sets the hostname or the IP address of the tablet.
        /// </summary>
        /// <value>Name of the host/IP address.</value>
        /// <returns>the hostname or the current IP address of the tablet</returns>
        public string Host {
            get { return _host; }
            set { _host = value; }
        }
        /// <summary>
        /// Gets a value indicating whether the debug is enabled on the tablet
        /// </summary>
        /// <value><c>true</c> if debugging is enabled on the tablet ; otherwise, <c>false</c>.</value>
        public bool IsTabletDebugEnabled { get; private set; }
        /// <summary>
        /// Gets the debug level of the tablet.(The value is not defined if the debug is not enabled i.e <see cref="IsTabletDebugEnabled"/> == false
        /// </summary>
        /// <value>The debug level for the tablet.</value>
        public string TabletDebugLevel { get; private set; }

        /// <summary>
        /// Gets the hostname or the IP address of the tablet (see <see cref="Host"/>).
        /// </summary>
        public string HostAddress {
            get { return _host; }
        }
         #endregion Properties

        #region Public methods
        private void SetTabletDebugLevel()
        {            
            // Read the tablet debug level
            int regValue = RegistryManager.GetTabletDebugLevel();
            if (regValue > 0)
            {
                IsTabletDebugEnabled = true;
                TabletDebugLevel = regValue.ToString();
            }
            else
            {
                IsTabletDebugEnabled = false;
                TabletDebugLevel = null;
            }
        }
        private int ConnectionTimeout {
            get
            {
                return _connectionTimeout;
            }
            set {
                if (value < ConstantData.requestTimeout) {
                    _connectionTimeout = ConstantData.requestTimeout;
                } else {
              _connectionTimeout = value;
                    WebClientTorroraTablet.LogService.Logger.DebugFormat("The device connection timeout is {0} milliseconds.", value);
                }       
            }
        }
        /// <summary>
        /// Adds parameter 'debug' with the Tablet debug level to the collection.
        /// </summary>
        /// <param name="postData">collection in which adding the debug parameter.</param>
        private void addDebugParameter(ref NameValueCollection postData) {
            if (IsTabletDebugEnabled && !string.IsNullOrEmpty(TabletDebugLevel))
            {
                if (postData == null)
                {
                    postData = new NameValueCollection();
                }
                postData.Add("debug", TabletDebugLevel);
                
            }
        }
        /// <summary>
        /// Updates the login and password
        /// </summary>
        /// <remarks>Existing cookie to login.cgi will be removed</remarks>
        /// <param name="login">user name</param>
        /// <param name="password">password</param>
        /// <returns>true if the login and password are in the correct format</returns>
        public bool UpdateCredential(string login, string password) {
            bool ret = false;
            if (login != null && password != null) {
                _login = login;
                _password = password;

                //Remove existing cookie to login.cgi
                _cookieManager.ClearCookies(false);
                
                ret = true;
            }
            return ret;
        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Sends HTTP GET request.
        /// </summary>
        /// <param name="requestUri">Absolute URI to request.</param>
        /// <param name="auth">Set to true only if a cookie is required for authentification</param>
        /// <param name="error">An error description whenever an error status is returned</param>
        /// <param name="requestDataCollection">(Optional)Parameters appended to the URI.</param>
        /// <param name="errorId">Internal error code</param>
        /// <returns>string</returns>
        private string SendGetReq(Uri requestUri, bool auth, ref string error, ref int errorId, NameValueCollection requestDataCollection)
        {
            string ret = null;
            Stream rsps = null;

            try
            {
                string finalUrl = CreateParamsString(requestDataCollection, ParamTransferMethod.Get);
                HttpWebRequest rqst = (HttpWebRequest)WebRequest.Create(requestUri + finalUrl);
                rqst.UserAgent = string.Format(
                                    "{0}/{1} ({2}; {3})",
                                    "QNXWebClient",
                                    "1.0",
                                    SystemEnvironment.Instance.OSVersionDetails.VersionString,
                                    CultureInfo.CurrentCulture.Name);
                if (auth)
                {
                    rqst.CookieContainer = new CookieContainer();
                    CookieCollection cookies = (_cookieManager.GetCookies());
                    if (cookies != null && cookies.Count > 0)
                    {
                        rqst.CookieContainer.Add(cookies);
                    }
                }
                rqst.Method = "GET";
                rqst.Timeout = ConnectionTimeout;
                rqst.Proxy = GlobalProxySelection.GetEmptyWebProxy();

                //Sending the request
                HttpWebResponse rspns = (HttpWebResponse)rqst.GetResponse();

                // Update cookie
                _cookieManager.UpdateCookies(rspns, false);

                rsps = rspns.GetResponseStream();
                StreamReader sr = new StreamReader(rsps);
                ret = sr.ReadToEnd();

            }
            catch (WebException e)
            {
                error = "SendGetReq - WebException occured - Status: " + e.Status + "\r\nDescription: " + e.Message;
                errorId = TorroraService.ERROR_HTTPWEBFAILURE;
 
            }
            catch (Exception e)
            {
                error = "SendGetReq - Exception occured:\r\nDescription: " + e.Message + "\r\nDetailled info: " + e.Message;
                errorId = TorroraService.ERROR_HTTPREQUEST;
                
            }
            finally
            {
                if (rsps != null)
                {
                    rsps.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Sends HTTP POST request.
        /// </summary>
        /// <param name="requestUri">Absolute URI to request.</param>
        /// <param name="auth">Set to true only if a cookie is required for authentification</param>
        /// <param name="requestDataCollection">(Optional)Data string to post to the URI.</param>
        /// <param name="error">An error description whenever an error status is returned</param>
        /// <param name="errorId">Internal error code</param>
        /// <returns>string</returns>
        private string SendPostReq(Uri requestUri, bool auth, ref string error, ref int errorId, NameValueCollection requestDataCollection)
        {
            string ret = null;
            Stream rsps = null;
            Stream rqstStrm = null;
            string postData;

            try
            {

                postData = CreateParamsString(requestDataCollection, ParamTransferMethod.Post);
                HttpWebRequest rqst = (HttpWebRequest)WebRequest.Create(requestUri);
                rqst.UserAgent = string.Format(
                               "{0}/{1} ({2}; {3})",
                               "QNXWebClient",
                               "1.0",
                               SystemEnvironment.Instance.OSVersionDetails.VersionString,
                               CultureInfo.CurrentCulture.Name);
                if (auth)
                {
                    rqst.CookieContainer = new CookieContainer();
                    CookieCollection cookies = (_cookieManager.GetCookies());
                    if (cookies != null && cookies.Count > 0)
                    {
                        rqst.CookieContainer.Add(cookies);
                    }
                }
               
                rqst.Method = "POST";
                rqst.Timeout = ConnectionTimeout;
                rqst.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                rqst.ContentType = "application/x-www-form-urlencoded";
                if (postData.Length > 0) {
                   
                    byte[] requestBytes = Encoding.ASCII.GetBytes(postData);
                    rqst.ContentLength = requestBytes.Length;
                    rqstStrm = rqst.GetRequestStream();
                    rqstStrm.Write(requestBytes, 0, requestBytes.Length);
                    rqstStrm.Close();

                    
                }
                else {
                    rqst.ContentLength = 0;
                }
                //Sending the request
                HttpWebResponse rspns = (HttpWebResponse)rqst.GetResponse();

                // Update cookie
                _cookieManager.UpdateCookies(rspns, false);

                rsps = rspns.GetResponseStream();
                StreamReader sr = new StreamReader(rsps);
                ret = sr.ReadToEnd();
            }
            catch (WebException e)
            {
              
                error = "SendPostReq - WebException occured - Status: " + e.Status + "\r\nDescription: " + e.Message;
                errorId = TorroraService.ERROR_HTTPWEBFAILURE;

            }
            catch (Exception e)
            {
                error = "SendPostReq - Exception occured:\r\nDescription: " + e.Message + "\r\nDetailled info: " + e.Message;
                errorId = TorroraService.ERROR_HTTPREQUEST;

            }
            finally
            {
                if (rsps != null)
                {
                    rsps.Close();
                }
                if (rqstStrm != null)
                {
                    rqstStrm.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Sends HTTP GET request and writes a binary response to <see cref="BackupOutputStream"/>.
        /// </summary>
        /// <param name="requestUri">Absolute URI to request.</param>
        /// <param name="auth">Set to true only if a cookie is required for authentification</param>
        /// <param name="error">An error description whenever an error status is returned</param>
        /// <param name="errorId">Internal error code</param>
        /// <param name="requestDataCollection">(Optional)Parameters appended to the URI.</param>
        /// <returns>string</returns>
        public string GetLargeFile(Uri requestUri, bool auth, ref string error, ref int errorId, NameValueCollection requestDataCollection)
        {
            string ret = null;
            Stream rsps = null;

            try
            {
                string finalUrl = CreateParamsString(requestDataCollection, ParamTransferMethod.Get);
                HttpWebRequest rqst = (HttpWebRequest)WebRequest.Create(requestUri + finalUrl);
                rqst.UserAgent = string.Format(
                                    "{0}/{1} ({2}; {3})",
                                     "QNXWebClient",
                                     "1.0",
                                     SystemEnvironment.Instance.OSVersionDetails.VersionString,
                                     CultureInfo.CurrentCulture.Name);
                rqst.ReadWriteTimeout = ConstantData.readWriteTimeout;
                rqst.Method = "GET";
                rqst.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                if (auth)
                {
                    rqst.CookieContainer = new CookieContainer();
                    CookieCollection cookies = (_cookieManager.GetCookies());
                    if (cookies != null && cookies.Count > 0)
                    {
                        rqst.CookieContainer.Add(cookies);
                    }
                }

                HttpWebResponse rspns = (HttpWebResponse)rqst.GetResponse();

                // Update cookie
                _cookieManager.UpdateCookies(rspns, false);

                string contentType = rspns.ContentType;
                if ("application/octet-stream" == contentType)
                {
                    long output_length = -1; //tell client to read as much as possible, we don't know the actual file size until the whole thing is done
                    rsps = rspns.GetResponseStream();
                    if (BackupOutputStream == null || !BackupOutputStream.Write(rsps, output_length))
                    {
                        error = "Write failed - it could be an ERROR or a CANCEL";
                        errorId = TorroraService.ERROR_WRITE_FAILED;
                    }
                }
                else if ("text/xml" == contentType)
                {
                    rsps = rspns.GetResponseStream();
                    StreamReader sr = new StreamReader(rsps);
                    ret = sr.ReadToEnd();
                }
                else
                {
                    error = string.Format("Invalid Content-Type - The format '{0}' returned by the server is not supported", contentType);
                    errorId = TorroraService.ERROR_INVALID_CONTENTTYPE;
                    rspns.Close();
                }
            }
            catch (WebException e)
            {

                error = "GetLargeFile - WebException occured - Status: " + e.Status + "\r\nDescription: " + e.Message;
                errorId = TorroraService.ERROR_HTTPWEBFAILURE;

            }
            catch (Exception e)
            {
                error = "GetLargeFile - Exception occured:\r\nDescription: " + e.Message + "\r\nDetailled info: " + e.Message;
                errorId = TorroraService.ERROR_HTTPREQUEST;

            }
            finally
            {

                if (rsps != null)
                {
                    rsps.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Sends HTTP POST request with the content of <see cref="RestoreInputStream"/>.
        /// </summary>
        /// <param name="requestUri">Absolute URI to request.</param>
        /// <param name="auth">Set to true only if a cookie is required for authentification</param>
        /// <param name="streamSize">Size of the entire stream that will be sent</param>
        /// <param name="error">An error description whenever an error status is returned</param>
        /// <param name="errorId">Internal error code</param>
        /// <param name="requestDataCollection">(Optional)Parameters appended to the URI.</param>
        /// <returns>string</returns>
        public string SendLargeFile(Uri requestUri, bool auth, long streamSize, ref string error, ref int errorId, NameValueCollection requestDataCollection)
        {
            string ret = null;
            Stream rsps = null;
            Stream rqstStrm = null;
            HttpWebRequest rqst = null;
            if (RestoreInputStream != null)
            {
                try
                {
                    string finalUrl = CreateParamsString(requestDataCollection, ParamTransferMethod.Get);
                    rqst = (HttpWebRequest)WebRequest.Create(requestUri + finalUrl);
                    rqst.UserAgent = string.Format(
                                        "{0}/{1} ({2}; {3})",
                                         "QNXWebClient",
                                         "1.0",
                                         SystemEnvironment.Instance.OSVersionDetails.VersionString,
                                         CultureInfo.CurrentCulture.Name);
                    rqst.Timeout = System.Threading.Timeout.Infinite;
                    rqst.AllowWriteStreamBuffering = false;
                    rqst.ReadWriteTimeout = ConstantData.readWriteTimeout;
                    rqst.KeepAlive = false;
                    rqst.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                    if (auth)
                    {
                        rqst.CookieContainer = new CookieContainer();
                        CookieCollection cookies = (_cookieManager.GetCookies());
                        if (cookies != null && cookies.Count > 0)
                        {
                            rqst.CookieContainer.Add(cookies);
                        }
                    }
                    rqst.Method = "POST";
                    rqst.ContentType = "application/octet-stream";
                    rqst.ContentLength = streamSize;

                    //Sending the request
                    rqstStrm = rqst.GetRequestStream();
                    if (rqstStrm.CanWrite)
                    {
                        int result = RestoreInputStream.Read(rqstStrm, streamSize);
                        if (result >= 0 || result == -1)
                        {
                            HttpWebResponse rspns = (HttpWebResponse)rqst.GetResponse();

                            // Update cookie
                            _cookieManager.UpdateCookies(rspns, false);

                            rsps = rspns.GetResponseStream();
                            StreamReader sr = new StreamReader(rsps);
                            ret = sr.ReadToEnd();
                        }
                        else if (result == -2)
                        {
                            error = "WebClient SendLargeFile() - CANCEL";
                            errorId = TorroraService.ERROR_CANCELLED;
                        }
                        else
                        {
                            error = "WebClient SendLargeFile() - UNEXPECTED RESULT";
                            errorId = TorroraService.ERROR_CANCELLED;
                        }
                    }
                    else
                    {
                        error = "Network stream not writeable";
                        errorId = TorroraService.ERROR_NETWORKSTREAM_NOTWRITEABLE;
                    }
                }
                catch (WebException e)
                {

                    error = "SendLargeFile - WebException occured - Status: " + e.Status + "\r\nDescription: " + e.Message;
                    errorId = TorroraService.ERROR_HTTPWEBFAILURE;

                }
                catch (Exception e)
                {

                    error = "SendLargeFile - Exception occured:\r\nDescription: " + e.Message + "\r\nDetailled info: " + e.Message;
                    errorId = TorroraService.ERROR_HTTPREQUEST;
                }
                finally
                {
                    if (rsps != null)
                    {
                        rsps.Close();
                    }
                    //We always try to close properly Stream - In the case the socket is not open anymore - We ignore the exception
                    //to avoid replacing the current return value - This will avoid to throw exception on Subsequent command thus preserving all info related to the error that might have occured
                    if (rqstStrm != null)
                    {
                        try
                        {
                            rqstStrm.Flush();
                            rqstStrm.Close();
                        }
                        catch (Exception e)
                        {
                            if (error == null) //Note the other condition should not happen - it would mean we have an error from the frm command
                            {
                                error = "SendLargeFile - Exception occured on closing Request Stream:\r\nDescription: " + e.Message + "\r\nDetailled info: " + e.Message;
                                errorId = TorroraService.ERROR_HTTPREQUEST;
                            }
                        }
                    }
                }

            }
            else
            {
                error = "SendLargeFile Invalid parameters";
                errorId = TorroraService.ERROR_INVALID_PARAMETERS;
            }

            return ret;
        }

        /// <summary>
        /// Create the parameters for the POST or GET request as a String
        /// </summary>
        /// <param name="requestDataCollection"> Collection of URI parameter</param>
        /// <param name="method">Post or Get method</param>
        /// <returns>Request string</returns>
        private static string CreateParamsString(NameValueCollection requestDataCollection, ParamTransferMethod method)
        {
            string postData;
            string paramsPrefix = "";

            if (method == ParamTransferMethod.Get)
            {
                paramsPrefix = "?";
            }
            
            if (requestDataCollection != null && requestDataCollection.Count > 0)
            {
                StringBuilder postDataBuilder = new StringBuilder();
                //Append the requestDataCollection in the form of key-value pairs.
                //Set the Querystring Values as the key and data collected as the value.


                postDataBuilder.Append(paramsPrefix + Uri.EscapeDataString(requestDataCollection.GetKey(0))
                    + "=" + Uri.EscapeDataString(requestDataCollection.Get(0)));

                for (int i = 1; i < requestDataCollection.Count; i++)
                {
                    postDataBuilder.Append("&" + Uri.EscapeDataString(requestDataCollection.GetKey(i))
                        + "=" + Uri.EscapeDataString(requestDataCollection.Get(i)));
                }

                postData = postDataBuilder.ToString();
            }
            else
            {
                postData = "";
            }
            return postData;
        }

        #endregion Private methods

        #region Public methods
        /// <summary>
        /// This API is designed for sending command to the tablet.
        /// </summary>
        /// <remarks>
        /// Before executiong any command, this method checks all required parameter have been provided.
        /// If one of the expected parameters is null or a void the a the internal error code is provided while 
        /// a internal error description is returned.
        /// Internal errors are the following :
        /// <ul>
        ///     <li>6000 Command not implemented</li>
        ///     <li>6001 No response retrieved from the server</li>
        ///     <li>6002 Web exception raised</li> 
        ///     <li>6003 Exception raised by the Desktop </li>
        ///     <li>6004 Invalid parameters</li>
        ///     <li>6005 Invalid Content-Type - The format returned by the server is not supported</li>
        ///     <li>6006 Error while trying to convert the response to a XML</li>
        ///     <li>6007 Write failed on the output stream</li>
        ///     <li>6009 Transfer cancelled or unexpected result</li>
        ///     <li>6010 Network stream not writeable</li>
        /// </ul>
        /// </remarks>
        /// <param name="cmd">Command to run</param>
        /// <param name="cmdDataCollection">Set of parameter linked to the cmd (e.g file size when requesting the auto upload of logs.) or NULL</param>
        /// <param name="auth">Set to true only if a session cookie should be used for this connection</param>
        /// <returns>The XML response of the tablet or an XML error document</returns>
        public XmlDocument SendCommand(CommandType cmd, NameValueCollection cmdDataCollection, bool auth)
        {
            XmlDocument xmlResp = null;
            string resp = null;
            bool errorOccurred = false;
            string error = null;
            string rootTag = null;
            string param;
            string size = null;
            Uri fullUri = null;

            string type = null;
            NameValueCollection uriDataCollection = null;
            int returnedErrorId = 0;

             LogService.Logger.DebugFormat("WebClient ENTERING SendCommand() - Command: {0}", cmd);

            string httpHeader = _useSSL ? "https://" : "http://";
            //For SSL connection, the header should be 'https://'
            switch (cmd)
            {
                #region Discovery
                case CommandType.GetDiscoveryInfo:
                    rootTag = "device_characteristics";
                    fullUri = new Uri(httpHeader + _host + "discovery.cgi");
                    resp = SendGetReq(fullUri, auth, ref error, ref returnedErrorId, null);
                    break;
                #endregion Discovery

                #region Authentification
                case CommandType.ValidatePassword:
                    rootTag = "Auth";
                    fullUri = new Uri(httpHeader + _host + "login.cgi");
                    uriDataCollection = new NameValueCollection();
                    uriDataCollection.Add("user", _login);
                    uriDataCollection.Add("passwd", _password);

                    //Always delete last cookie for this URL /login to authenticate a new user
                    _cookieManager.ClearCookies(true);

                    resp = SendPostReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);
                    break;

                case CommandType.GetAuthentication:
                    rootTag = "Auth";
                    fullUri = new Uri(httpHeader + _host + "login.cgi");
                    uriDataCollection = new NameValueCollection();
                    uriDataCollection.Add("request_version", (2).ToString());
                    addDebugParameter(ref uriDataCollection);

                    //Always delete last cookie for this URL /login to authenticate a new user
                    _cookieManager.ClearCookies(true);

                    resp = SendGetReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);
                    break;

                case CommandType.SendChallengeData:
                    string challenge_result = null;

                    rootTag = "Auth";
                    uriDataCollection = new NameValueCollection();
                    uriDataCollection.Add("request_version", (2).ToString());
                    
                    if ((cmdDataCollection != null)
                        && (cmdDataCollection.Get("challenge_data") != null))
                    {
                        challenge_result = cmdDataCollection.GetValues("challenge_data")[0];
                        uriDataCollection.Add("challenge_data", challenge_result);
                        addDebugParameter(ref uriDataCollection);

                        fullUri = new Uri(httpHeader + _host + "login.cgi");
                        resp = SendGetReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);

                        // Always delete last cookie for this URL /login to authenticate a new user
                        _cookieManager.ClearCookies(true);
                    }
                    else
                    {
                        // Bad parameters - a least one required parameter has not been provided to the function
                        error = cmd + " Invalid parameters";
                        returnedErrorId = 6004;
                        errorOccurred = true;
                    }
                    break;
                #endregion Authentification

                #region Backup Management

                case CommandType.BackupList:
                    string queryWhat = null;
                    rootTag = "BackupList";
                    uriDataCollection = new NameValueCollection();

                    if ((cmdDataCollection != null)
                        && (cmdDataCollection.Get("query") != null))
                    {
                        queryWhat = cmdDataCollection.GetValues("query")[0];
                        uriDataCollection.Add("query", queryWhat);
                        addDebugParameter(ref uriDataCollection);

                        fullUri = new Uri(httpHeader + _host + "backup.cgi");
                        // Always delete last cookie for this URL /login to authenticate a new user
                        _cookieManager.ClearCookies(true);

                        resp = SendGetReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);
                    }
                    else
                    {
                        // Bad parameters - a least one required parameter has not been provided to the function
                        error = cmd + " Invalid parameters";
                        returnedErrorId = 6004;
                    }

                    break;

                
                case CommandType.BackupStart:

                    string backupMode = null;

                    rootTag = "BackupStart";
                    uriDataCollection = new NameValueCollection();

                    if ((cmdDataCollection != null)
                        && (cmdDataCollection.Get("mode") != null))
                    {
                        backupMode = cmdDataCollection.GetValues("mode")[0];

                        uriDataCollection.Add("mode", backupMode);
                        addDebugParameter(ref uriDataCollection);

                        fullUri = new Uri(httpHeader + _host + "backup.cgi");
                        // Always delete last cookie for this URL /login to authenticate a new user
                        _cookieManager.ClearCookies(true);

                        resp = SendPostReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);

                    }
                    else
                    {
                        // Bad parameters - a least one required parameter has not been provided to the function
                        error = string.Format("{0} {1} {2}", cmd, "Invalid parameters", (cmdDataCollection == null)? "collection not defined (NULL)" : "Key mode not defined");
                        returnedErrorId = 6004;
                        errorOccurred = true;
                    }
                    break;

                case CommandType.BackupStartActivity:

                    rootTag = "BackupStartActivity";
                    uriDataCollection = new NameValueCollection();
                     uriDataCollection.Add("query", "activity");
                        addDebugParameter(ref uriDataCollection);

                        fullUri = new Uri(httpHeader + _host + "backup.cgi");

                        resp = SendGetReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);

                    
                    break;

                case CommandType.BackupGetFile:

                    string fileType = null;

                    rootTag = "BackupGet";

                    if ((cmdDataCollection != null)
                        && (cmdDataCollection.Get("type") != null))
                    {
                        fileType = cmdDataCollection.GetValues("type")[0];

                    }

                    if (fileType != null)
                    {
                        // Build the list of parameters to be inserted in the request Collection 
                        uriDataCollection = new NameValueCollection();
                        uriDataCollection.Add("type", fileType);
                        addDebugParameter(ref uriDataCollection);

                        fullUri = new Uri(httpHeader + _host + "backup.cgi");
                        resp = GetLargeFile(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);

                        if (error == null && resp == null)
                        {
                            xmlResp = CreateXMLAction ("Success", rootTag);
                        }
                    }
                    else
                    {
                        // Bad parameters - a least one required parameter has not been provided to the function
                        error = cmd + " Invalid parameters: file type not defined";
                        returnedErrorId = 6004;
                        errorOccurred = true;
                    }
                    break;

                case CommandType.BackupCheck:

                    rootTag = "BackupCheck";

                    uriDataCollection = null;
                    
                    addDebugParameter(ref uriDataCollection);

                    fullUri = new Uri(httpHeader + _host + "backup.cgi");

                    resp = SendPostReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);

                    break;

                case CommandType.BackupEnd:
                    string backupStatus = null;
                    uriDataCollection = new NameValueCollection();

                    rootTag = "BackupEnd";

                    if ((cmdDataCollection != null)
                        && (cmdDataCollection.Get("status") != null))
                    {
                        backupStatus = cmdDataCollection.GetValues("status")[0];
                        uriDataCollection.Add("status", backupStatus);

                        if ("error" == backupStatus)
                        {
                            if (cmdDataCollection.Get("error") != null)
                            {
                                param = cmdDataCollection.GetValues("error")[0];
                                uriDataCollection.Add("error", param);
                            }
                            else
                            {
                                error = cmd + " Invalid parameters";
                                returnedErrorId = 6004;
                                errorOccurred = true;
                            }
                        }
                    }
                    else
                    {
                        error = cmd + " Invalid parameters";
                        returnedErrorId = 6004;
                        errorOccurred = true;
                    }

                    if (!errorOccurred)
                    {
                        addDebugParameter(ref uriDataCollection);
                        fullUri = new Uri(httpHeader + _host + "backup.cgi");
                        resp = SendPostReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);
                        
                        // Always delete last cookie for this URL /login to authenticate a new user
                        _cookieManager.ClearCookies(true);
                    }
                    break;

                #endregion Backup Management

                #region Restore Management

                case CommandType.RestoreStart:

                    string restoreMode = null;

                    rootTag = "RestoreStart";
                    uriDataCollection = new NameValueCollection();

                    if ((cmdDataCollection != null)
                        && (cmdDataCollection.Get("mode") != null)
                        && (cmdDataCollection.Get("totalsize") != null))
                    {
                        restoreMode = cmdDataCollection.GetValues("mode")[0];
                        size = cmdDataCollection.GetValues("totalsize")[0];
                    }

                    if (restoreMode != null && size != null && ToolBox.IsInt64(size))
                    {
                        uriDataCollection.Add("action", "restore");
                        uriDataCollection.Add("mode", restoreMode);
                        uriDataCollection.Add("totalsize", size);
                         addDebugParameter(ref uriDataCollection);

                        fullUri = new Uri(httpHeader + _host + "backup.cgi");

                        // Always delete last cookie for this URL /login to authenticate a new user
                        _cookieManager.ClearCookies(true);

                        resp = SendPostReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);

                        

                    }
                    else
                    {
                        // Bad parameters - a least one required parameter has not been provided to the function
                        error = cmd + " Invalid parameters";
                        returnedErrorId = 6004;
                        errorOccurred = true;
                    }
                    break;

                case CommandType.RestoreSendFile:

                    string restorePartition = null;

                    rootTag = "RestoreSend";

                    if ((cmdDataCollection != null) 
                        && (cmdDataCollection.Get("type") != null)
                        && (cmdDataCollection.Get("size") != null))
                    {
                        type = cmdDataCollection.GetValues("type")[0];
                        restorePartition = cmdDataCollection.GetValues("size")[0];
                    }

                    if (type != null && restorePartition != null && ToolBox.IsInt64(restorePartition))
                    {
                        // Build the list of parameters to be inserted in the request Collection 
                        uriDataCollection = new NameValueCollection();
                        uriDataCollection.Add("action", "restore");
                        uriDataCollection.Add("type", type);
                        uriDataCollection.Add("size", restorePartition);
                        addDebugParameter(ref uriDataCollection);

                        fullUri = new Uri(httpHeader + _host + "backup.cgi");
                        resp = SendLargeFile(fullUri, auth, Convert.ToInt64(restorePartition), ref error, ref returnedErrorId, uriDataCollection);
                    }
                    else
                    {
                        // Bad parameters - a least one required parameter has not been provided to the function
                        error = cmd + " Invalid parameters";
                        returnedErrorId = 6004;
                        errorOccurred = true;
                    }
                    break;

                case CommandType.RestoreEnd:

                    string restoreStatus = null;
                    uriDataCollection = new NameValueCollection();

                    rootTag = "RestoreEnd";

                    if ((cmdDataCollection != null)
                        && (cmdDataCollection.Get("status") != null))
                    {
                        restoreStatus = cmdDataCollection.GetValues("status")[0];
                        uriDataCollection.Add("status", restoreStatus);

                        if ("error" == restoreStatus)
                        {
                            if (cmdDataCollection.Get("error") != null)
                            {
                                param = cmdDataCollection.GetValues("error")[0];
                                uriDataCollection.Add("error", param);
                            }
                            else
                            {
                                error = cmd + " Invalid parameters";
                                returnedErrorId = 6004;
                                errorOccurred = true;
                            }
                        }
                    }
                    else
                    {
                        error = cmd + " Invalid parameters";
                        returnedErrorId = 6004;
                        errorOccurred = true;
                    }

                    if (!errorOccurred)
                    {
                        uriDataCollection.Add("action", "restore");
                        addDebugParameter(ref uriDataCollection);
                        fullUri = new Uri(httpHeader + _host + "backup.cgi");
                        resp = SendPostReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);
                        
                        //Always delete last cookie for this URL /login to authenticate a new user
                        _cookieManager.ClearCookies(true);
                    }
                    break;
                #endregion Restore Management

                #region Installation Management

                case CommandType.UpdateStart:

                    string updateMode = null;
                    string updateSize = null;
                    rootTag = "UpdateStart";
                    uriDataCollection = new NameValueCollection();

                    if ((cmdDataCollection != null)
                        && (cmdDataCollection.Get("mode") != null)
                        && (cmdDataCollection.Get("size") != null))
                    {
                        updateMode = cmdDataCollection.GetValues("mode")[0];
                        updateSize = cmdDataCollection.GetValues("size")[0];
                        uriDataCollection.Add("mode", updateMode);
                        uriDataCollection.Add("size", updateSize);
                        addDebugParameter(ref uriDataCollection);
                        

                        fullUri = new Uri(httpHeader + _host + "update.cgi");

                        // Always delete last cookie for this URL /login to authenticate a new user
                        _cookieManager.ClearCookies(true);

                        resp = SendPostReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);

                    }
                    else
                    {
                        // Bad parameters - a least one required parameter has not been provided to the function
                        error = cmd + " Invalid parameters";
                        returnedErrorId = 6004;
                        errorOccurred = true;
                    }
                    break;

                case CommandType.UpdateSendFile:

                    string updateFileSize = null;

                    rootTag = "UploadSend";

                    if ((cmdDataCollection != null)
                        && (cmdDataCollection.Get("type") != null)
                        && (cmdDataCollection.Get("size") != null))
                    {
                        type = cmdDataCollection.GetValues("type")[0];
                        updateFileSize = cmdDataCollection.GetValues("size")[0];
                    }

                    if (updateFileSize != null && ToolBox.IsInt64(updateFileSize))
                    {
                        // Build the list of parameters to be inserted in the request Collection 
                        uriDataCollection = new NameValueCollection();
                        uriDataCollection.Add("type", type);
                        addDebugParameter(ref uriDataCollection);

                        fullUri = new Uri(httpHeader + _host + "update.cgi");
                        resp = SendLargeFile(fullUri, auth, Convert.ToInt64(updateFileSize), ref error, ref returnedErrorId, uriDataCollection);
                    }
                    else
                    {
                        // Bad parameters - a least one required parameter has not been provided to the function
                        error = cmd + " Invalid parameters";
                        returnedErrorId = 6004;
                        errorOccurred = true;
                    }
                    break;
                #region Get Update status

                case CommandType.UpdateGetProgress:
                    rootTag = "UpdateProgress";
                    uriDataCollection = null;
                    addDebugParameter(ref uriDataCollection);
                    fullUri = new Uri(httpHeader + _host + "update.cgi");
                    resp = SendPostReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);
                    break;
                #endregion Get Update status

                case CommandType.UpdateEnd:

                    string updateStatus = null;
                    uriDataCollection = new NameValueCollection();

                    rootTag = "UpdateEnd";

                    if ((cmdDataCollection != null)
                        && (cmdDataCollection.Get("status") != null))
                    {
                        updateStatus = cmdDataCollection.GetValues("status")[0];
                        uriDataCollection.Add("status", updateStatus );

                        if ("error" == updateStatus)
                        {
                            if (cmdDataCollection.Get("error") != null)
                            {
                                param = cmdDataCollection.GetValues("error")[0];
                                uriDataCollection.Add("error", param);
                            }
                            else
                            {
                                error = cmd + " Invalid parameters";
                                returnedErrorId = 6004;
                                errorOccurred = true;
                            }
                        }
                    }
                    else
                    {
                        error = cmd + " Invalid parameters";
                        returnedErrorId = 6004;
                        errorOccurred = true;
                    }

                    if (!errorOccurred)
                    {
                        addDebugParameter(ref uriDataCollection);
                        fullUri = new Uri(httpHeader + _host + "update.cgi");
                        resp = SendPostReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);
                        
                        //Always delete last cookie for this URL /login to authenticate a new user
                        _cookieManager.ClearCookies(true);
                    }
                    break;

                #endregion Installation Management

                #region Wipe Management

                case CommandType.Wipe:
                    rootTag = "Wipe";
                    fullUri = new Uri(httpHeader + _host + "wipe.cgi");
                    uriDataCollection = new NameValueCollection();
                    uriDataCollection.Add("wipe", "wipe");

                    // Always delete last cookie for this URL /login to authenticate a new user
                    _cookieManager.ClearCookies(true);

                    resp = SendPostReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);
                    _cookieManager.ClearCookies(true);
                    break;

                #endregion Wipe Management

                #region GetDynamicProperties
                case CommandType.GetDynamicProperties:
                    rootTag = "GetDynamicProperties";
                    fullUri = new Uri(httpHeader + _host + "dynamicProperties.cgi");

                    uriDataCollection = new NameValueCollection();
                    uriDataCollection.Add("Get Dynamic Properties", "Get Dynamic Properties");

                    //Always delete last cookie for this URL /login to authenticate a new user
                    _cookieManager.ClearCookies(true);

                    resp = SendPostReq(fullUri, auth, ref error, ref returnedErrorId, uriDataCollection);
                    _cookieManager.ClearCookies(true);
                    break;
                #endregion GetDynamicProperties
                #region Unknown Commands
                default:
                    rootTag = "Unknown";
                    LogService.Logger.ErrorFormat("Unknown Command: {0}", cmd);
                    error = "Command not implemented";
                    returnedErrorId = 6000;
                    errorOccurred = true;
                    break;
                #endregion Unknown Commands
             }

            if (error == null)
            {
                if (xmlResp == null) // if a XML doc was not created already
                {
                    if (resp != null)
                    {
                        //We assume the received response is in XML but it might not be or badly formatted (incorrect XML)
                        try
                        {
                            xmlResp = new XmlDocument();
                            xmlResp.LoadXml(resp);
                        }
                        catch (Exception ex)
                        {
                            returnedErrorId = 6006;
                            error = "[Desktop Error] Error while trying to convert the response to a XML:\n" + ex.Message;
                            LogService.Logger.ErrorFormat("{0} WebClient::SendCommand -  {1} Error while trying to convert the response to a XML:\n{2}", "[Desktop Error]", cmd, ex.Message);
                            errorOccurred = true;
                        }
                    }
                }
                else
                {
                    if (resp == null) // does resp has no value anymore because it was transformed into xmlResp - This is the EXPECTED RESULT!
                    {
                        LogService.Logger.DebugFormat("WebClient::SendCommand - {0} No response retrieved from the server - This is an EXPECTED RESULT:", cmd);
                    }
                    else // this is an ERROR
                    {
                        LogService.Logger.ErrorFormat("{0} WebClient::SendCommand - {1} UNEXPECTED RESULT a response has been received from the serveur but DTM still generated a internal response", "[Desktop Error]", cmd);
                        error = "Impossible to retrieve Response from the server";
                        returnedErrorId = 6001;
                        errorOccurred = true;
                    }
                }
            }
            else //ERROR Occured
            {
                if (resp == null) // no response received from the server  
                {
                    LogService.Logger.ErrorFormat("{0} WebClient::SendCommand - {1} Impossible to retrieve response from the server - An ERROR occurred: i.e connection closed by the server, Web or general exception in the Web client, etc: {2}", "[Desktop Error]", cmd, error);

                    if (returnedErrorId == 0)
                    {
                        returnedErrorId = 6001;
                    }
                    errorOccurred = true;
                }
                else // a response has been received but an intermediary method has generated an error
                {
                    LogService.Logger.ErrorFormat("{0} WebClient::SendCommand - {1} We received a response from the server but an internal error occured:", "[Desktop Error]", cmd);
                    if (returnedErrorId == 0)
                    {
                        returnedErrorId = 6003;
                    }
                    errorOccurred = true;
                }
            }

            if (errorOccurred)
            {
                xmlResp = CreateXMLError(returnedErrorId, error, rootTag);
            }

            LogService.Logger.DebugFormat("WebClient EXITING SendCommand()");

            return xmlResp;
        }
       

        /// <summary>
        /// As SendCommand(cmd, cmdDataCollection, auth); the last argument is not used by this client.
        /// </summary>
        public XmlDocument SendCommand(CommandType cmd, NameValueCollection cmdDataCollection, bool auth, bool unused)
        {
            return SendCommand(cmd, cmdDataCollection, auth);
        }

        /// <summary>
        /// Sends a command whose reply is read as a stream: the device metadata (metadata.cgi), XML or image bytes.
        /// </summary>
        /// <param name="cmd">Command to run (GetDeviceMetaData)</param>
        /// <param name="cmdDataCollection">Parameters appended to the URI</param>
        /// <param name="timeout">Timeout of the request in milliseconds</param>
        /// <param name="errorId">Internal error code (see <see cref="SendCommand(CommandType, NameValueCollection, bool)"/>)</param>
        /// <param name="contentType">Content type of the reply</param>
        /// <returns>The reply stream, which the caller closes, or null on error</returns>
        public Stream SendStreamCommand(CommandType cmd, NameValueCollection cmdDataCollection, int timeout, ref int errorId, ref string contentType)
        {
            string error = null;
            if (cmd != CommandType.GetDeviceMetaData)
            {
                LogService.Logger.ErrorFormat("Unknown Command: {0}", cmd);
                errorId = 6000;
                return null;
            }

            string httpHeader = _useSSL ? "https://" : "http://";
            Uri fullUri = new Uri(httpHeader + _host + "metadata.cgi");
            Stream stream = new CalneVio.Services.Device.HttpControlChannel.WebRequester(_cookieManager, ConnectionTimeout)
                .SendStreamGetRequest(fullUri, true, ref error, ref errorId, ref contentType, cmdDataCollection, timeout);
            if (stream == null)
            {
                LogService.Logger.ErrorFormat("WebClient::SendStreamCommand - {0} {1}", cmd, error);
            }
            return stream;
        }

        /// <summary>
        /// Creates a XML file with the given information - An 'Error' tag is always created
        /// </summary>
        /// <param name="errorCode">Code Value to report in the 'ErrorIdentifier' tag</param>
        /// <param name="errorStr">String Value to report in the 'ErrorDescription' tag</param> 
        /// <param name="roottag">Identifier of the information retrieved on the tablet - Should be the Command Type</param>
        /// <returns>Return the XML created or NULL if the required parameters are not all filled </returns>
        private static XmlDocument CreateXMLError(int errorCode, string errorStr, string roottag) 
        {
            XmlDocument xmlRes = null;

            if (errorCode != 0
                && errorStr != null
                && roottag != null)
            {
                xmlRes = new XmlDocument();
                XmlDeclaration xmldecl;
                //creates new XmlDocument
                xmldecl = xmlRes.CreateXmlDeclaration("1.0", null, null);
                xmlRes.AppendChild(xmldecl);

                //Create main response element
                XmlElement rootElmt = xmlRes.CreateElement("TorroraTabletResponse");
                xmlRes.AppendChild(rootElmt);

                //Create element for request
                XmlElement rootTagElmt = xmlRes.CreateElement(roottag);

                // Create element for response status - Set to Error
                XmlElement status = xmlRes.CreateElement("Status");
                status.InnerText = "Error";

                // Create element for the error
                XmlElement error = xmlRes.CreateElement("Error");
                XmlElement errorId = xmlRes.CreateElement("ErrorIdentifier");
                errorId.InnerText = errorCode.ToString();
                XmlElement errorDesc = xmlRes.CreateElement("ErrorDescription");
                //Update Error String to identify Error was generated on the Desktop
                errorDesc.InnerText = "[Desktop Error] " + errorStr;

                //Compose XML Error response
                rootElmt.AppendChild(rootTagElmt);
                rootTagElmt.AppendChild(status);
                error.AppendChild(errorId);
                error.AppendChild(errorDesc);
                rootTagElmt.AppendChild(error);
                }
            // Return the XML document
            return xmlRes;
        }

        /// <summary>
        /// Creates a static XML file with the given information - A Status tag is always created
        /// </summary>
        /// <param name="statusResult">Value to report in the 'Status' tag</param>
        /// <param name="roottag">Identifier of the information retrieved on the tablet - Should be the Command Type</param>
        /// <returns>Return the XML created or NULL if the required parameters are not all filled </returns>
        private static XmlDocument CreateXMLAction(string statusResult, string roottag)
        {
            XmlDocument xmlRes = null;

            if (statusResult != null
                && roottag != null)
            {
                xmlRes = new XmlDocument();
                XmlDeclaration xmldecl;
                //creates new XmlDocument
                xmldecl = xmlRes.CreateXmlDeclaration("1.0", null, null);
                xmlRes.AppendChild(xmldecl);

                //Create main response element
                XmlElement rootElmt = xmlRes.CreateElement("TorroraTabletResponse");
                xmlRes.AppendChild(rootElmt);

                //Create element for request
                XmlElement rootTagElmt = xmlRes.CreateElement(roottag);

                // Create element for response status - Set to the given status
                XmlElement status = xmlRes.CreateElement("Status");
                status.InnerText = statusResult;

                //Compose XML response
                rootElmt.AppendChild(rootTagElmt);
                rootTagElmt.AppendChild(status);

                 
            }
            // Return the XML document
            return xmlRes;
        }

        /// <summary>
        /// This call back handler throws an exception when a XML validation error is reported.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ValidationCallBack(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            throw new Exception(e.Message);
        }

        /// <summary>
        /// Enable SSL connection to be used when calling WebClient API
        /// </summary>
        /// <returns>
        /// True when successfully completed
        /// </returns>
        public bool ActivateSSL()
        {
            _useSSL = true;
            ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificateCallBack;
            return true;
        }

        /// <summary>
        /// Disables SSL connection and removes the certificate validation call back.
        /// </summary>
        /// <returns>
        /// True when successfully completed
        /// </returns>
        public bool DeactivateSSL()
        {
            _useSSL = false;
            //Remove the validation call back
            ServicePointManager.ServerCertificateValidationCallback = null;
            return true;
        }

        /// <summary>
        /// Select certificate check function.
        /// </summary>
        /// <param name="sender">Object instanciating the event</param>
        /// <param name="certificate">X509 certificate </param>
        /// <param name="chain">Chain</param>
        /// <param name="policyErrors">Sslpolicy errors</param>
        /// <returns>Always true to validate the selected certificate </returns>
        private static bool ValidateRemoteCertificateCallBack(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            return true;
        }

        public void LogCookies(string referer, CookieCollection cookies)
        {

            if (cookies != null && cookies.Count > 0)
            {

                foreach (Cookie cookie in cookies)
                {

                }

            }

        }
        #endregion Public methods
    }
}
