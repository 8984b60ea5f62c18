/*
 * Sends HTTP GET and POST requests through HttpWebRequest, attaching cookies from a CookieMgr and
 * an optional client certificate, and passes each response to CookieMgr.UpdateCookies. Each public
 * request method enters the read side of _requestLock, builds its request with CreateParamsString
 * and CreateWebRequest, registers it in _listRequests under _lockState, performs the exchange,
 * then unregisters it and exits the lock in a finally block. Invalidate and Cancel abort
 * registered requests from other threads, and after Invalidate the instance refuses every later
 * request. PauseRequestProcessing takes the write side so that new requests on other threads wait
 * until ResumeRequestProcessing. Failures come back through the ref error and errorId arguments
 * and a null result, not as exceptions.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using CalneVio.Services.QNXDevice.HttpControlChannel;
using System.Collections.Specialized;
using System.IO;
using Torrora.Common.Utilities;
using System.Collections.Generic;

namespace CalneVio.Services.Device.HttpControlChannel
{
    public class WebRequester
    {
        /// <summary>
        /// Default request timeout in milliseconds. CreateWebRequest uses it whenever a caller
        /// passes a timeout of 0.
        /// </summary>
        private readonly int _connectionTimeout;
        private readonly CookieMgr _cookieManager = null;
        /// <summary>
        /// Added to every request created after setClientCertificate is called. Requests already
        /// created keep whatever they had.
        /// </summary>
        private X509Certificate _clientCertificate = null;
        /// <summary>
        /// Request methods hold the read side for their whole exchange, and PauseRequestProcessing
        /// holds the write side. Recursion is enabled because SendGetRequest holds a read lock
        /// while calling SendStreamGetRequest, which enters it again on the same thread.
        /// </summary>
        private readonly ReaderWriterLockSlim _requestLock = null;
        /// <summary>
        /// Starts true and is set to false only by Invalidate. Nothing sets it back, so an
        /// invalidated instance has to be replaced rather than reused.
        /// </summary>
        private bool _isValid = true;
        /// <summary>
        /// In-flight requests that Invalidate or Cancel can abort. It is guarded by _lockState,
        /// like _isValid.
        /// </summary>
        private List<WebRequestWithType> _listRequests = null;
        private Object _lockState = null;

        /// <summary>
        /// Pairs a request with its category so that Cancel can abort only the requests of one
        /// WebRequestType.
        /// </summary>
        private class WebRequestWithType
        {
            public WebRequestWithType(WebRequestType type, HttpWebRequest request)
            {
                Type = type;
                Request = request;
            }

            public WebRequestWithType( )
            {
            }

            public WebRequestType Type { get; set; }
            public HttpWebRequest Request { get; set; }
        }

        public WebRequester(CookieMgr cookieManager, int connectionTimeout)
        {
            _cookieManager = cookieManager;
            _connectionTimeout = connectionTimeout;
            _requestLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            _isValid = true;
            _lockState = new Object();
            _listRequests = new List<WebRequestWithType>();
            LogService.Logger.DebugFormat("Create web request object. {0}", GetHashCode());
        }

        public void setClientCertificate(X509Certificate certificate)
        {
            _clientCertificate = certificate;
        }

        /// <summary>
        /// Sets _isValid and aborts under the same lock that request methods use to check _isValid
        /// and register. A request therefore either registers first and is aborted here, or sees
        /// the flag and returns "Webrequester invalidated". An aborted request makes its pending
        /// GetResponse or stream call throw a WebException, which the owning method reports as
        /// ERROR_HTTPWEBFAILURE.
        /// </summary>
        public void Invalidate()
        {
            LogService.Logger.DebugFormat("Invalidate web request object. {0}", GetHashCode());
            lock (_lockState)
            {
                _isValid = false;
                foreach (var webRequestWithType in _listRequests)
                {
                    LogService.Logger.DebugFormat("Aborting request: {0}", webRequestWithType.Request.RequestUri);
                    webRequestWithType.Request.Abort();
                }
                // Clearing here is why the request methods' finally blocks skip removal once
                // _isValid is false: the entry is already gone.
                _listRequests.Clear();
            }
        }

        /// <summary>
        /// Aborts only the registered requests whose Type matches, leaving others running and the
        /// instance valid. Requests started with the default type Unknown are cancelled together by
        /// Cancel(WebRequestType.Unknown).
        /// </summary>
        public void Cancel(WebRequestType type)
        {
            List<WebRequestWithType> listRemove;
            lock (_lockState)
            {
                listRemove = new List<WebRequestWithType>();
                foreach (var webRequestWithType in _listRequests)
                {
                    if (webRequestWithType.Type == type)
                    {
                        LogService.Logger.DebugFormat("Aborting request: {0}", webRequestWithType.Request.RequestUri);
                        webRequestWithType.Request.Abort();
                        listRemove.Add(webRequestWithType);
                    }
                }
                // Removal happens in a second pass because removing from _listRequests inside the
                // first foreach would throw InvalidOperationException. The owning method's later
                // Remove for the same entry simply finds nothing.
                foreach (var webRequestWithType in listRemove)
                {
                    _listRequests.Remove(webRequestWithType);
                }
                listRemove.Clear();
            }
        }

        public bool IsValid
        {
            get
            {
                lock (_lockState)
                {
                    return _isValid;
                }
            }
        }

        public Stream SendStreamGetRequest(Uri requestUri, bool auth, ref string error, ref int errorId, ref String contentType, NameValueCollection requestDataCollection, int timeout = 0, WebRequestType type = WebRequestType.Unknown)
        {
            // The read lock is held until the finally block, so a PauseRequestProcessing call on
            // another thread waits for this request to finish sending and receiving headers, but
            // not for the caller to read the returned stream.
            _requestLock.EnterReadLock();
            HttpWebRequest request = null;
            WebRequestWithType webRequestWithType = null;
            try
            {
                // With appendUri true, a collection {a="1", b="x y"} becomes "?a=1&b=x%20y", which
                // CreateWebRequest appends to the URI.
                string paramsString = CreateParamsString(requestDataCollection, true);
                request = CreateWebRequest(requestUri, paramsString, auth, ParamTransferMethod.Get, timeout);
                lock (_lockState)
                {
                    // The request object already exists at this point, but it is neither
                    // registered nor sent. The early return still runs the finally block, which
                    // skips removal because webRequestWithType is null and then releases the read
                    // lock.
                    if (!_isValid)
                    {
                        error = "Webrequester invalidated";
                        errorId = TorroraService.ERROR_HTTPREQUEST;
                        return null;
                    }
                    webRequestWithType = new WebRequestWithType(type, request);
                    _listRequests.Add(webRequestWithType);
                }
                // HttpWebRequest throws WebException for non-success statuses, so only successful
                // responses reach the lines below.
                var responseHandle = (HttpWebResponse)request.GetResponse();
                contentType = responseHandle.ContentType;
                // On success error holds the HTTP status description, such as "OK". A non-null
                // error alone therefore does not mean failure; the null return is the failure
                // signal.
                error = responseHandle.StatusDescription;
                _cookieManager.UpdateCookies(responseHandle, false, requestUri.Host);
                // The caller owns this stream and must close it. The request is unregistered in
                // finally before the caller reads it, so Invalidate and Cancel no longer reach it.
                return responseHandle.GetResponseStream();
            }
            catch (WebException webEx)
            {
                error = "SendGetReq - WebException occured - Status: " + webEx.Status + "\r\nDescription: " + webEx.Message;
                errorId = TorroraService.ERROR_HTTPWEBFAILURE;
            }
            catch (Exception ex)
            {
                error = "SendGetReq - Exception occured:\r\nDescription: " + ex.Message + "\r\nDetailled info: " + ex.Message;
                LogService.Logger.DebugFormat("WebRequester SendStreamGetRequest - Other Exception: {0}", error);
                errorId = TorroraService.ERROR_HTTPREQUEST;
            }
            finally
            {
                lock (_lockState)
                {
                    if (webRequestWithType != null)
                    {
                        // When _isValid is false, Invalidate has already cleared the list, so
                        // there is nothing to remove.
                        if (_isValid)
                        {
                            _listRequests.Remove(webRequestWithType);
                        }
                    }
                }
                _requestLock.ExitReadLock();
            }
            return null;
        }

        /// <summary>
        /// This function sends data using POST command. The request parameters are send in the URL
        /// After receiving the content of the response, the function keeps the connection open. Only stream reading is permitted. 
        /// After the stream is closed (Stream.Close() by the caller) the connection will close
        /// as a consequence the request is send with the connection close instruction
        /// </summary>
        public Stream ExchangeDataRequest(Uri requestUri, Stream inputStream, NameValueCollection requestDataCollection, ref string error, ref int errorId, ref string contentType, int timeoutOverride = 0, WebRequestType type = WebRequestType.Unknown)
        {
            _requestLock.EnterReadLock();

            Stream outputStream = null;
            Stream requestStream = null;
            HttpWebRequest request = null;
            WebRequestWithType webRequestWithType = null;
            try
            {
                // Parameters travel in the URL with a leading "?", while the POST body comes from
                // inputStream.
                string paramsString = CreateParamsString(requestDataCollection, true);
                request = CreateWebRequest(requestUri, paramsString, true, ParamTransferMethod.Post, timeoutOverride);
                // With buffering off, the body is written straight to the network, which requires
                // ContentLength to be set before GetRequestStream. KeepAlive false sends
                // "Connection: close", so the connection ends when the caller closes the returned
                // stream.
                request.AllowWriteStreamBuffering = false;
                request.KeepAlive = false;
                request.ContentType = "application/octet-stream";
                // Reading Length requires a stream that knows its length. A stream that throws
                // NotSupportedException here ends up in the general catch as ERROR_HTTPREQUEST.
                request.ContentLength = inputStream.Length;
                lock (_lockState)
                {
                    if (!_isValid)
                    {
                        error = "Webrequester invalidated";
                        errorId = TorroraService.ERROR_HTTPREQUEST;
                        return null;
                    }
                    webRequestWithType = new WebRequestWithType(type, request);
                    _listRequests.Add(webRequestWithType);
                }
                requestStream = request.GetRequestStream();
                if (requestStream.CanWrite)
                {
                    // Copies from inputStream's current position to its end. The number of bytes
                    // written must match the ContentLength set above, taken from the total Length,
                    // so inputStream is expected to be at position 0.
                    inputStream.CopyTo(requestStream);
                    var responseHandle = (HttpWebResponse)request.GetResponse();
                    contentType = responseHandle.ContentType;
                    _cookieManager.UpdateCookies(responseHandle, false, requestUri.Host);
                    /// response data. This stream will be closed by the caller.
                    /// after the stream is closed (Stream.Close() by the caller)
                    /// the connection will close as a consequence the Request stream 
                    /// is send with the "Connection: Close" header
                    return responseHandle.GetResponseStream();
                }
                // Reached only when the request stream is not writable. The method then falls
                // through to the final return null.
                error = "Network stream not writeable";
                errorId = TorroraService.ERROR_NETWORKSTREAM_NOTWRITEABLE;
            }
            catch (WebException webEx)
            {
                error = "ExchangeDataRequest - WebException occured - Status: " + webEx.Status + "\r\nDescription: " + webEx.Message;
                errorId = TorroraService.ERROR_HTTPWEBFAILURE;
            }
            catch (Exception ex)
            {
                error = "ExchangeDataRequest - Exception occured:\r\nDescription: " + ex.Message + "\r\nDetailled info: " + ex.Message;
                errorId = TorroraService.ERROR_HTTPREQUEST;
            }
            finally
            {
                // The read lock is released and the entry unregistered before the returned
                // response stream is consumed, as in SendStreamGetRequest.
                lock (_lockState)
                {
                    if (webRequestWithType != null)
                    {
                        if (_isValid)
                        {
                            _listRequests.Remove(webRequestWithType);
                        }
                    }
                }
                _requestLock.ExitReadLock();
                if (outputStream != null)
                {
                    outputStream.Close();
                }
                // The request stream is closed on every path, including after a successful return,
                // because the response stream has already been handed out.
                if (requestStream != null)
                {
                    try
                    {
                        requestStream.Flush();
                        requestStream.Close();
                    }
                    catch (Exception exc)
                    {
                        // A close failure is recorded only if error was still null. It does not
                        // change the value already chosen for return, so a stream may be returned
                        // with error set.
                        if (error == null)
                        {
                            error = "ExchangeDataRequest - Exception occured on closing Request Stream:\r\nDescription: " + exc.Message + "\r\nDetailled info: " + exc.Message;
                            errorId = TorroraService.ERROR_HTTPREQUEST;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the whole body of SendStreamGetRequest's response into a string with
        /// StreamReader's default encoding handling. It returns null on any failure, leaving the
        /// error details set by SendStreamGetRequest or by the catch below.
        /// </summary>
        public string SendGetRequest(Uri requestUri, bool auth, ref string error, ref int errorId, ref String contentType, NameValueCollection requestDataCollection, int timeoutOverride = 0, WebRequestType type = WebRequestType.Unknown)
        {
            string returnValue = null;
            try
            {
                // Entering the read lock here and again inside SendStreamGetRequest relies on the
                // recursion policy set in the constructor. The outer lock keeps a pause waiting
                // until the body has been fully read.
                _requestLock.EnterReadLock();
                // The using block disposes the response stream after reading, which releases the
                // connection that SendStreamGetRequest left open.
                using (Stream stream = SendStreamGetRequest(requestUri, auth, ref error, ref errorId, ref contentType, requestDataCollection, timeoutOverride, type))
                {
                    if (stream != null)
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            returnValue = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = "SendGetReq - Exception occured:\r\nDescription: " + ex.Message + "\r\nDetailled info: " + ex.Message;
                errorId = TorroraService.ERROR_HTTPREQUEST;
            }
            finally
            {
                _requestLock.ExitReadLock();
            }
            return returnValue;
        }

        public void LogCookies(string referer, CookieCollection cookies)
        {
            if (cookies.Count > 0)
            {
                foreach (Cookie cookie in cookies)
                {
                }
            }
        }

        /// <summary>
        /// HttpWebResponse and HttpWebRequest resources should be closed. This code will not close.
        /// </summary>
        public string SendPostRequest(Uri requestUri, bool auth, ref string error, ref int errorId, NameValueCollection queryDataCollection, string postData, WebRequestType type = WebRequestType.Unknown)
        {
            _requestLock.EnterReadLock();
            string returnValue = null;
            HttpWebRequest request = null;
            WebRequestWithType webRequestWithType = null;
            try
            {
                // queryString stays null when there are no query parameters. Appending null to the
                // URI string in CreateWebRequest adds nothing.
                string queryString = null;
                if (queryDataCollection != null)
                {
                    queryString = CreateParamsString(queryDataCollection, true);
                }
                // A timeout of 0 selects the constructor's _connectionTimeout.
                request = CreateWebRequest(requestUri, queryString, auth, ParamTransferMethod.Post, 0);
                lock (_lockState)
                {
                    if (!_isValid)
                    {
                        error = "Webrequester invalidated";
                        errorId = TorroraService.ERROR_HTTPREQUEST;
                        return null;
                    }
                    webRequestWithType = new WebRequestWithType(type, request);
                    _listRequests.Add(webRequestWithType);
                }
                request.ContentType = "application/x-www-form-urlencoded";

                // A null postData throws NullReferenceException here, which the general catch
                // reports as ERROR_HTTPREQUEST. The other overload always passes a non-null
                // string.
                if (postData.Length > 0)
                {
                    // Encoding.ASCII turns any non-ASCII character into '?'. The text is expected
                    // to be already URL-encoded, as CreateParamsString produces.
                    byte[] buffer = Encoding.ASCII.GetBytes(postData);
                    request.ContentLength = buffer.Length;
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(buffer, 0, buffer.Length);
                    }
                }
                else
                {
                    // An empty body sends "Content-Length: 0" without ever opening the request
                    // stream.
                    request.ContentLength = 0;
                }
                var response = (HttpWebResponse)request.GetResponse();
                _cookieManager.UpdateCookies(response, false, requestUri.Host);
                using (Stream responseHandle = response.GetResponseStream())
                {
                    if (null != responseHandle)
                    {
                        using (StreamReader strmreader = new StreamReader(responseHandle))
                        {
                            returnValue = strmreader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                error = "SendPostReq - WebException occured - Status: " + webEx.Status + "\r\nDescription: " + webEx.Message;
                errorId = TorroraService.ERROR_HTTPWEBFAILURE;
            }
            catch (Exception ex)
            {
                error = "SendPostReq - Exception occured:\r\nDescription: " + ex.Message + "\r\nDetailled info: " + ex.Message;
                errorId = TorroraService.ERROR_HTTPREQUEST;
            }
            finally
            {
                lock (_lockState)
                {
                    if (webRequestWithType != null)
                    {
                        if (_isValid)
                        {
                            _listRequests.Remove(webRequestWithType);
                        }
                    }
                }
                _requestLock.ExitReadLock();
            }
            return returnValue;
        }

        /// <summary>
        /// HttpWebResponse and HttpWebRequest resources should be closed. This code will close.
        /// </summary>
        public string SendPostRequest(Uri requestUri, bool auth, ref string error, ref int errorId, NameValueCollection requestDataCollection, WebRequestType type = WebRequestType.Unknown)
        {
            // With appendUri false there is no leading "?", so {user="a b", id="7"} becomes the
            // form body "user=a%20b&id=7". A null or empty collection gives "", which takes the
            // zero-length branch of the other overload.
            string postString = CreateParamsString(requestDataCollection, false);
            return SendPostRequest(requestUri, auth, ref error, ref errorId, null, postString, type);
        }

        /// <summary>
        /// HttpWebResponse and HttpWebRequest resources should be closed. This code will close.
        /// </summary>
        public string SendPostMultipartRequest(Uri requestUri, bool auth, ref string error, ref int errorId, NameValueCollection postDataCollection, WebRequestType type = WebRequestType.Unknown)
        {
            _requestLock.EnterReadLock();
            string returnValue = null;
            HttpWebRequest request = null;
            WebRequestWithType webRequestWithType = null;
            try
            {
                // All data goes in the body, so the URI is used unchanged.
                request = CreateWebRequest(requestUri, String.Empty, auth, ParamTransferMethod.Post, 0);
                lock (_lockState)
                {
                    if (!_isValid)
                    {
                        error = "Webrequester invalidated";
                        errorId = TorroraService.ERROR_HTTPREQUEST;
                        return null;
                    }
                    webRequestWithType = new WebRequestWithType(type, request);
                    _listRequests.Add(webRequestWithType);
                }
                // The boundary is 27 dashes followed by the current tick count in hexadecimal, so
                // it differs between calls made at different ticks.
                var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                // Keys and values are inserted without escaping. For a key "k" and value "v" one
                // part reads "--<boundary>\r\nContent-Disposition: form-data;
                // name="k"\r\n\r\nv\r\n".
                string formDataFormat = "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n";
                Stream requestStream = request.GetRequestStream();
                // A null postDataCollection throws here and is reported as ERROR_HTTPREQUEST. For
                // a key with several values, the indexer returns them joined by commas in one
                // part.
                foreach (string key in postDataCollection.Keys)
                {
                    string postFormData = String.Format(formDataFormat, boundary, key, postDataCollection[key]);
                    byte[] buffer = Encoding.UTF8.GetBytes(postFormData);
                    requestStream.Write(buffer, 0, buffer.Length);
                }

                byte[] endBoundaryBuffer = Encoding.UTF8.GetBytes("--" + boundary + "--");
                requestStream.Write(endBoundaryBuffer, 0, endBoundaryBuffer.Length);
                // The request stream has to be closed before GetResponse so that the buffered body
                // is complete and can be sent.
                requestStream.Close();

                var response = (HttpWebResponse)request.GetResponse();
                _cookieManager.UpdateCookies(response, false, requestUri.Host);
                using (Stream responseStream = response.GetResponseStream())
                {
                    if (null != responseStream)
                    {
                        using (StreamReader strmreader = new StreamReader(responseStream))
                        {
                            returnValue = strmreader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                error = "SendPostReq - WebException occured - Status: " + webEx.Status + "\r\nDescription: " + webEx.Message;
                errorId = TorroraService.ERROR_HTTPWEBFAILURE;
            }
            catch (Exception ex)
            {
                error = "SendPostReq - Exception occured:\r\nDescription: " + ex.Message + "\r\nDetailled info: " + ex.Message;
                errorId = TorroraService.ERROR_HTTPREQUEST;
            }
            finally
            {
                lock (_lockState)
                {
                    if (webRequestWithType != null)
                    {
                        if (_isValid)
                        {
                            _listRequests.Remove(webRequestWithType);
                        }
                    }
                }
                _requestLock.ExitReadLock();
            }
            return returnValue;
        }

        /// <summary>
        /// Builds "key=value" pairs joined by "&amp;", each key and value escaped with
        /// Uri.EscapeDataString, prefixed with "?" when appendUri is true. A null or empty
        /// collection yields "" in both modes.
        /// </summary>
        private static string CreateParamsString(NameValueCollection requestDataCollection, bool appendUri)
        {
            string paramsString;
            string ampersand = "";

            if (appendUri)
            {
                ampersand = "?";
            }

            if (requestDataCollection != null && requestDataCollection.Count > 0)
            {
                var paramsStringBuilder = new StringBuilder();
                // The first pair gets the "?" or nothing, and every later pair gets "&". Get(idx)
                // joins multiple values of one key with commas, which are escaped to %2C. A null
                // key or value makes EscapeDataString throw, and the callers' catch blocks turn
                // that into ERROR_HTTPREQUEST.
                paramsStringBuilder.Append(ampersand + Uri.EscapeDataString(requestDataCollection.GetKey(0)) + "=" + Uri.EscapeDataString(requestDataCollection.Get(0)));
                for (int idx = 1; idx < requestDataCollection.Count; idx++)
                {
                    paramsStringBuilder.Append("&" + Uri.EscapeDataString(requestDataCollection.GetKey(idx)) + "=" + Uri.EscapeDataString(requestDataCollection.Get(idx)));
                }
                paramsString = paramsStringBuilder.ToString();
            }
            else
            {
                paramsString = "";
            }
            return paramsString;
        }

        /// <summary>
        /// In the case the requestDataCollection contains an Int64 type value, request this value with Get64("key_name") method
        /// </summary>
        public string GetLargeFile(Uri requestUri, bool auth, ref string error, ref int errorId, NameValueCollection requestDataCollection, ITorroraTabletOutputStm outputStream, WebRequestType type = WebRequestType.Unknown)
        {
            // Downloads with a GET request and branches on the exact Content-Type string. Binary
            // content is handed to outputStream and the method returns null. "text/xml" content is
            // returned as a string, and any other type sets ERROR_INVALID_CONTENTTYPE.
            _requestLock.EnterReadLock();
            string returnValue = null;
            Stream stream = null;
            HttpWebRequest request = null;
            WebRequestWithType webRequestWithType = null;
            try
            {
                string paramsString = CreateParamsString(requestDataCollection, true);
                request = CreateWebRequest(requestUri, paramsString, auth, ParamTransferMethod.Get, 0);
                lock (_lockState)
                {
                    if (!_isValid)
                    {
                        error = "Webrequester invalidated";
                        errorId = TorroraService.ERROR_HTTPREQUEST;
                        return null;
                    }
                    webRequestWithType = new WebRequestWithType(type, request);
                    _listRequests.Add(webRequestWithType);
                }
                // This uses the default _connectionTimeout. The 5-hour ReadWriteTimeout from
                // CreateWebRequest is what bounds the time spent reading a slow body.
                var response = (HttpWebResponse)request.GetResponse();
                _cookieManager.UpdateCookies(response, false, requestUri.Host);
                // The comparisons below are plain string equality, so a header such as "text/xml;
                // charset=utf-8" does not match and falls to the unsupported-type branch.
                string contentType = response.ContentType;
                if ("application/octet-stream" == contentType) /// value of stream_size was not transmitted AND the xml response is expected by qnx
                {
                    const long streamSize = -1; /// RDP client for qnx, implementation under issue says that this is not important, it will read until all the data is read
                    stream = response.GetResponseStream();
                    // A null outputStream and a false return from Write share one error code. In
                    // both cases returnValue stays null, so callers have to check errorId to tell
                    // success from failure.
                    if (outputStream == null || !outputStream.Write(stream, streamSize))
                    {
                        error = "Write failed - it could be an ERROR or a CANCEL";
                        errorId = TorroraService.ERROR_WRITE_FAILED;
                    }
                }
                else if ("text/xml" == contentType) /// value of stream_size was not given AND no "Content-Type" header was present
                {
                    /// response should only contain error messages
                    stream = response.GetResponseStream();
                    // The text read here is returned as the method result and also marks this
                    // branch apart from a binary success, which returns null.
                    if (null != stream)
                    {
                        using (var reader = new System.IO.StreamReader(stream))
                        {
                            returnValue = reader.ReadToEnd();
                        }
                    }
                }
                else
                {
                    error = String.Format("Invalid Content-Type - The format '{0}' returned by the server is not supported", contentType);
                    errorId = TorroraService.ERROR_INVALID_CONTENTTYPE;
                    // Only this branch closes the response directly. In the other branches,
                    // closing the response stream in finally releases the connection.
                    response.Close();
                }
            }
            catch (WebException webEx)
            {
                error = "GetLargeFile - WebException occured - Status: " + webEx.Status + "\r\nDescription: " + webEx.Message;
                errorId = TorroraService.ERROR_HTTPWEBFAILURE;
            }
            catch (Exception ex)
            {
                error = "GetLargeFile - Exception occured:\r\nDescription: " + ex.Message + "\r\nDetailled info: " + ex.Message;
                errorId = TorroraService.ERROR_HTTPREQUEST;
            }
            finally
            {
                lock (_lockState)
                {
                    if (webRequestWithType != null)
                    {
                        if (_isValid)
                        {
                            _listRequests.Remove(webRequestWithType);
                        }
                    }
                }
                _requestLock.ExitReadLock();
                // The stream is closed after the read lock is released, so a pending pause may
                // proceed while the close is still running.
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Creates every request used by this class: URL, user agent, timeouts, method, no proxy,
        /// the optional client certificate and, when auth is true, the cookies from CookieMgr.
        /// </summary>
        private HttpWebRequest CreateWebRequest(Uri requestUri, string queryString, bool auth, ParamTransferMethod transferMethod, int timeoutOverride = 0)
        {
            // The query string is concatenated to the URI text, so queryString must already start
            // with "?" (or be empty or null).
            var request = (HttpWebRequest)WebRequest.Create(requestUri + queryString);
            request.UserAgent = String.Format("{0}/{1} ({2}; {3})", "QNXWebClient", "1.0", SystemEnvironment.Instance.OSVersionDetails.VersionString, System.Globalization.CultureInfo.CurrentCulture.Name);
            // 5 * 60 * 60 * 1000 = 18,000,000 ms, which is 5 hours, for stream reads and writes.
            // Timeout below covers only GetResponse and GetRequestStream.
            request.ReadWriteTimeout = 5 * 60 * 60 * 1000;
            // For example, with _connectionTimeout 30000, an override of 0 gives 30000 ms and an
            // override of 5000 gives 5000 ms.
            request.Timeout = (timeoutOverride == 0) ? _connectionTimeout : timeoutOverride;
            request.Method = transferMethod == ParamTransferMethod.Get ? "GET" : "POST";
            // With a null Proxy, the request connects directly and bypasses any system proxy
            // settings.
            request.Proxy = null;  //proxy http requests will fail.

            if (_clientCertificate != null)
            {
                request.ClientCertificates.Add(_clientCertificate);
            }

            // Each authenticated request gets a fresh container filled from CookieMgr. Cookies
            // received in the response therefore reach later requests only through UpdateCookies.
            if (auth)
            {
                request.CookieContainer = new CookieContainer();
                CookieCollection cookies = _cookieManager.GetCookies();
                if ((cookies != null) && (cookies.Count > 0))
                {
                    foreach (Cookie cookie in cookies)
                    {
                        var cookieCount = request.CookieContainer.Count;
                        request.CookieContainer.Add(cookie);
                        // A cookie that did not raise the count was either rejected or replaced an
                        // entry with the same name, domain and path. The workaround is applied
                        // only when the cookie is also marked expired.
                        if (request.CookieContainer.Count != cookieCount + 1)
                        {
                            if (cookie.Expired)
                            {
                                //unexplained behaviour when client cookie expires issued by iscp.api (cookies magically disappear apply expiry workaround to force expiration in cookiecontainer
                                LogService.Logger.DebugFormat("{0}/{1} - using expiry workaround for {2}", requestUri.ToString(), queryString, cookie.Name);
                                // The expiry is moved one minute ahead only long enough for Add to
                                // accept the cookie, then restored on the Cookie instance returned
                                // by GetCookies.
                                DateTime oldExpiry = cookie.Expires;
                                cookie.Expires = DateTime.Now.AddMinutes(1);
                                request.CookieContainer.Add(cookie);
                                cookie.Expires = oldExpiry;
                            }
                        }
                    }
                }
            }
            return request;
        }

        /// <summary>
        /// In the case the requestDataCollection contains an Int64 type value, request this value with Get64("key_name") method
        /// </summary>
        public string SendLargeFile(Uri requestUri, bool auth, long streamSize, ref string error, ref int errorId, NameValueCollection requestDataCollection, ITorroraTabletInputStm inputStream, WebRequestType type = WebRequestType.Unknown)
        {
            // Unlike the other methods, the body is streamed from an ITorroraTabletInputStm that
            // writes straight into the request stream, and the declared length comes from the
            // caller.
            _requestLock.EnterReadLock();
            string returnValue = null;
            Stream resultStream = null;
            Stream requestStream = null;
            HttpWebRequest request = null;
            WebRequestWithType webRequestWithType = null;
            try
            {
                // Checked before any request is built. The finally block still runs and releases
                // the read lock.
                if (inputStream == null)
                {
                    error = "SendLargeFile Invalid parameters";
                    errorId = TorroraService.ERROR_INVALID_PARAMETERS;
                    return null;
                }
                string paramsString = CreateParamsString(requestDataCollection, true);
                request = CreateWebRequest(requestUri, paramsString, auth, ParamTransferMethod.Post, 0);
                // This overrides the timeout set by CreateWebRequest, so waiting for the request
                // stream and the response has no limit. Individual reads and writes are still
                // limited by the 5-hour ReadWriteTimeout.
                request.Timeout = Timeout.Infinite;
                // Without buffering, ContentLength must be known in advance, and inputStream.Read
                // is expected to write exactly streamSize bytes.
                request.AllowWriteStreamBuffering = false;
                request.KeepAlive = false;
                request.ContentType = "application/octet-stream";
                request.ContentLength = streamSize;
                lock (_lockState)
                {
                    if (!_isValid)
                    {
                        error = "Webrequester invalidated";
                        errorId = TorroraService.ERROR_HTTPREQUEST;
                        return null;
                    }
                    webRequestWithType = new WebRequestWithType(type, request);
                    _listRequests.Add(webRequestWithType);
                }
                requestStream = request.GetRequestStream();
                if (requestStream.CanWrite)
                {
                    // The result is an int compared against DataTransferResult values. Any value
                    // at or above SUCCESS, or exactly WRITEONLY, counts as success and leads to
                    // reading the response.
                    int result = inputStream.Read(requestStream, streamSize);
                    if (result >= (int)DataTransferResult.SUCCESS || result == (int)DataTransferResult.WRITEONLY)
                    {
                        var response = (HttpWebResponse)request.GetResponse();
                        _cookieManager.UpdateCookies(response, false, requestUri.Host);
                        resultStream = response.GetResponseStream();
                        if (null != resultStream)
                        {
                            using (var reader = new System.IO.StreamReader(resultStream))
                            {
                                returnValue = reader.ReadToEnd();
                            }
                        }
                    }
                    else if (result == (int)DataTransferResult.FAIL_CANCEL)
                    {
                        error = "WebClient SendLargeFile() - CANCEL";
                        errorId = TorroraService.ERROR_CANCELLED;
                    }
                    else
                    {
                        // Any result other than success, WRITEONLY or FAIL_CANCEL is reported with
                        // the same ERROR_CANCELLED code as a cancel, and only the error text tells
                        // them apart.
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
            catch (WebException webEx)
            {
                error = "SendLargeFile - WebException occured - Status: " + webEx.Status + "\r\nDescription: " + webEx.Message;
                errorId = TorroraService.ERROR_HTTPWEBFAILURE;
            }
            catch (Exception ex)
            {
                error = "SendLargeFile - Exception occured:\r\nDescription: " + ex.Message + "\r\nDetailled info: " + ex.Message;
                errorId = TorroraService.ERROR_HTTPREQUEST;
            }
            finally
            {
                lock (_lockState)
                {
                    if (webRequestWithType != null)
                    {
                        if (_isValid)
                        {
                            _listRequests.Remove(webRequestWithType);
                        }
                    }
                }
                _requestLock.ExitReadLock();
                if (resultStream != null)
                {
                    resultStream.Close();
                }
                // The request stream is flushed and closed last. A close failure is recorded only
                // if no earlier error was set.
                if (requestStream != null)
                {
                    try
                    {
                        requestStream.Flush();
                        requestStream.Close();
                    }
                    catch (Exception exc)
                    {
                        if (error == null)
                        {
                            error = "SendLargeFile - Exception occured on closing Request Stream:\r\nDescription: " + exc.Message + "\r\nDetailled info: " + exc.Message;
                            errorId = TorroraService.ERROR_HTTPREQUEST;
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Blocks until every in-flight request method on other threads has exited its read lock,
        /// then holds new ones off until ResumeRequestProcessing. Called from a thread that is
        /// itself inside a request method, it throws LockRecursionException, because a read lock
        /// cannot be upgraded.
        /// </summary>
        public void PauseRequestProcessing()
        {
            _requestLock.EnterWriteLock();
        }
        /// <summary>
        /// Must be called on the same thread that called PauseRequestProcessing. Otherwise
        /// ExitWriteLock throws SynchronizationLockException.
        /// </summary>
        public void ResumeRequestProcessing()
        {
            _requestLock.ExitWriteLock();
        }
    }
}
