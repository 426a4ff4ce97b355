/*
 * Sends one asynchronous GET or POST through HttpWebRequest and reports the outcome to callbacks
 * as a string. The constructor validates its input and builds the parameter text, appending it to
 * the URI for GET. start then chooses the path. POST first writes the text as the body in
 * GetRequestStreamCallback. Both paths end in GetResponseStreamCallback, which gives the body to
 * the success action on status 200 and a message to the failure action otherwise. The static
 * Cookie container is shared by every request that supports cookies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using TORVATRA.Error;

namespace TORVATRA.Util
{
    public class HttpRequestUtil
    {
        /// <summary>
        /// One error-code set shared by every argument check in this class; it is static, so all
        /// instances use the same set.
        /// </summary>
        private static ErrorCodesAndType _errorType = new ErrorCodesAndType(MajorCode.Execute, MinorCode.Common,
            ProcessType.HttpRequestUtil);

        /// <summary>
        /// Static, so every request from any instance that supports cookies uses this one
        /// container. Cookies stored from one response therefore go out with later requests.
        /// </summary>
        public static CookieContainer Cookie { get; set; }

        private Uri _uri;
        private Action<string> _successAction;
        private Action<string> _failedAction;
        private string _method;
        private IDictionary<string, string> _parameter;
        /// <summary>
        /// Built once in the constructor; it is the body for POST and the query text for GET.
        /// </summary>
        private string _parameterText;

        /// <summary>
        /// A failedAction left null here ignores failures; the constructor itself throws when it
        /// is null.
        /// </summary>
        public static void request(Uri uri, Action<string> successAction, Action<string> failedAction = null,
            IDictionary<string, string> parameter = null, string method = "POST")
        {
            HttpRequestUtil util = new HttpRequestUtil(uri, successAction, failedAction ?? (s => { }), parameter, method);
            util.start();
        }

        /// <param name="method">GET,POST</param>
        public HttpRequestUtil(Uri uri, Action<string> successAction, Action<string> failedAction,
            IDictionary<string, string> parameter, string method)
        {
            if (uri == null)
                throw new ArgumentNullAssert("uri", 0, _errorType);
            if (string.IsNullOrWhiteSpace(uri.OriginalString))
                throw new ArgumentEmptyAssert("uri", 0, _errorType);
            if (successAction == null)
                throw new ArgumentNullAssert("successAction", 1, _errorType);
            if (failedAction == null)
                throw new ArgumentNullAssert("failedAction", 2, _errorType);
            if (method == null)
                throw new ArgumentNullAssert("method", 3, _errorType);
            if (string.IsNullOrWhiteSpace(method))
                throw new ArgumentEmptyAssert("method", 3, _errorType);
            if (!"GET".Equals(method) && !"POST".Equals(method))
                throw new ArgumentAssert("method", 3, _errorType, CommonType.ParameterMissMatch);
            // Pairs are formatted as key=value and joined with '&', with no URL encoding, so a=1
            // and b=2 give "a=1&b=2". With no parameters the current DateTime ticks are sent
            // instead, so the text is never empty.
            if ((parameter != null) && (parameter.Count > 0))
                _parameterText = string.Join("&", parameter.Select(p => string.Format("{0}={1}", p.Key, p.Value)).ToArray());
            else
                _parameterText = DateTime.Now.Ticks.ToString();

            // GET appends the text with '?' when the URI has no query yet and with '&' when it has
            // one. A URI ending "?x=1" with a=1 therefore becomes "?x=1&a=1".
            if ("GET".Equals(method))
            {
                string s = uri.OriginalString;
                s += ((s.IndexOf("?") == -1) ? "?" + _parameterText : "&" + _parameterText);
                uri = new Uri(s);
            }
            _uri = uri;
            _successAction = successAction;
            _failedAction = failedAction;
            _method = method;
            _parameter = parameter;
        }

        public void start()
        {
            HttpWebRequest webRequest = (HttpWebRequest) HttpWebRequest.CreateHttp(_uri);
            webRequest.Method = _method;
            if (webRequest.Method == "POST")
                webRequest.ContentType = "application/x-www-form-urlencoded";
            if ((HttpRequestUtil.Cookie != null) && (webRequest.SupportsCookieContainer))
                webRequest.CookieContainer = HttpRequestUtil.Cookie;
            // Only POST asks for the request stream to write its body; a GET goes straight to the
            // response.
            if (webRequest.Method == "POST")
                webRequest.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), webRequest);
            else
                webRequest.BeginGetResponse(new AsyncCallback(GetResponseStreamCallback), webRequest);
        }

        /// <summary>
        /// Completes the request-stream call started by start. A blank text skips the body write
        /// but still requests the response.
        /// </summary>
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest webRequest = (HttpWebRequest) asynchronousResult.AsyncState;

            if (("POST".Equals(_method)) && (!string.IsNullOrWhiteSpace(_parameterText)))
            {
                try
                {
                    Stream stream = webRequest.EndGetRequestStream(asynchronousResult);
                    byte[] bytes = ByteConvertUtil.ConvertStringToByte(_parameterText);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Dispose();
                }
                catch (Exception ex)
                {
                    // A request that fails before its body is sent reaches the failure callback
                    // too, and asks for no response.
                    _failedAction.Invoke(string.Format("Http Request failed.Message={0}", ex.Message));
                    return;
                }
            }

            // Reached after the body has been written, or directly when there was nothing to
            // write.
            webRequest.BeginGetResponse(new AsyncCallback(GetResponseStreamCallback), webRequest);
        }

        /// <summary>
        /// Turns each outcome into one callback: a failure message from an exception, the body on
        /// status 200, or a failure for a null response or any other status.
        /// </summary>
        private void GetResponseStreamCallback(IAsyncResult result)
        {
            string failedMessage = null;
            HttpWebRequest webRequest = (HttpWebRequest) result.AsyncState;

            HttpWebResponse webResponse = null;
            try
            {
                webResponse = (HttpWebResponse) webRequest.EndGetResponse(result);
            }
            catch (WebException webException)
            {
                // A WebException that carries an HTTP response reports the response's status name
                // and description, for example Code=NotFound, and that response is disposed. Any
                // WebException without a response gets the fixed untrusted SSL/TLS description.
                HttpWebResponse webRes = webException.Response as HttpWebResponse;
                if (webRes != null)
                {
                    failedMessage = string.Format("Http Request failed.Code={0}, Description={1}", webRes.StatusCode,
                        webRes.StatusDescription);
                    webRes.Dispose();
                }
                else
                    failedMessage = string.Format("Http Request failed. Description={0}", "untrusted SSL/TLS");
            }
            catch (Exception ex)
            {
                failedMessage = string.Format("Http Request failed.Message={0}", ex.Message);
            }

            if (failedMessage != null)
            {
                _failedAction.Invoke(failedMessage);
            }
            else
            {
                // Only status 200 counts as success. Other status codes reaching this point go to
                // the failure action with the code's name.
                if ((webResponse != null) && ((int) webResponse.StatusCode == 200))
                {
                    // The whole body is read into memory as one string before the success action
                    // runs.
                    StreamReader sr = new StreamReader(webResponse.GetResponseStream());
                    string responseStr = sr.ReadToEnd();
                    sr.Dispose();
                    _successAction.Invoke(responseStr);
                }
                else if (webResponse == null)
                {
                    _failedAction.Invoke("response is null.");
                }
                else
                {
                    _failedAction.Invoke("response status code is not OK. code=" + webResponse.StatusCode);
                }
            }
        }
    }
}
