/*
 * Builds HTTP POST requests that go to a proxy on the local machine rather than straight to the
 * target host. Each request names a proxy method in its URL. Its body holds URL-encoded form
 * fields: the real target host, state read from the framework (MAC address, connection, web server
 * and lock flags, lock password) and the authenticator's credentials. These fields build up inside
 * the request as they are added, and TransformPostData appends the caller's own POST data after
 * them to form the body. The asynchronous stream and response calls pass straight through to the
 * wrapped WebRequest.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Browser;
using System.Text;
using System.Windows.Browser;
using NationalInstruments.SystemApi;

namespace NationalInstruments.Config.MAX
{
    public class ProxyRequestFactory : IRequestFactory
    {
        private const string RedirectTargetName = "RedirectTarget";
        private const string TargetMacAddressName = "TargetMacAddress";
        private const string IsTargetConnectedName = "IsTargetConnected";
        private const string IsWebServerRunningName = "IsWebServerRunning";
        private const string IsLockedName = "IsLocked";
        private const string LockPassword = "LockPassword";
        private const string NIAuthPassword = "NIAuthPassword";
        private const string NIAuthUsername = "NIAuthUsername";

        private mxSysFramework _framework;

        public ProxyRequestFactory(mxSysFramework framework)
        {
            _framework = framework;
        }

        public mxSysFramework Framework
        {
            get { return _framework; }
        }

        public IRequest CreateOpenRequest(string host)
        {
            // Only the proxy method name differs from CreateAuthenticatedRequest. The real host
            // travels as a form field, and the credentials are read from the authenticator at the
            // moment the request is built.
            var request = new ProxyWebRequest(host, "server");
            AddProxyData(request, host);
            request.AddPostInput(NIAuthUsername, this.Framework.Authenticator.Username);
            request.AddPostInput(NIAuthPassword, this.Framework.Authenticator.Password);
            return request;
        }

        public IRequest CreateAuthenticatedRequest(string host)
        {
            var request = new ProxyWebRequest(host, "server_authenticated");
            AddProxyData(request, host);
            request.AddPostInput(NIAuthUsername, this.Framework.Authenticator.Username);
            request.AddPostInput(NIAuthPassword, this.Framework.Authenticator.Password);
            return request;
        }

        public IRequest CreateEncryptedRequest(string host)
        {
            // Encrypted requests are refused outright, so callers get NotSupportedException
            // instead of a request.
            throw new NotSupportedException("POST data Encryption is not supported for RT targets.");
        }

        private void AddProxyData(ProxyWebRequest request, string host)
        {
            request.AddPostInput(RedirectTargetName, host);
            // When the framework has no MAC address, the field is left out entirely rather than
            // sent empty.
            if (Framework.TargetMacAddress != null)
            {
                request.AddPostInput(TargetMacAddressName, Framework.TargetMacAddress);
            }

            // Flags go through the bool overload, so they are sent as the text of bool.ToString(),
            // e.g. True or False.
            request.AddPostInput(IsTargetConnectedName, Framework.IsTargetConnected);
            request.AddPostInput(IsWebServerRunningName, Framework.IsWebServerRunning);
            request.AddPostInput(IsLockedName, Framework.IsLocked);
            request.AddPostInput(LockPassword, Framework.LockPassword);
        }


        /// <summary>
        /// Each instance wraps one WebRequest together with the form fields still waiting to be
        /// sent with it.
        /// </summary>
        private class ProxyWebRequest : IRequest
        {
            /// <summary>
            /// Additional form input to POST to the local device
            /// </summary>
            private StringBuilder _additionalPostData;

            /// <summary>
            /// The Http web request sending the POST to the local web server proxy
            /// </summary>
            private WebRequest _webRequest;

            public ProxyWebRequest(string host, string webMethod)
            {
                _additionalPostData = new StringBuilder();
                var webservice_uri = new Uri(string.Format("http://localhost:3580/nisysapi_proxy/{0}", webMethod));
                _webRequest = WebRequestCreator.ClientHttp.Create(webservice_uri);
                _webRequest.Method = "POST";
                _webRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                //Workaround SL4 bug for handling chunked responses due to problem with system web proxy 
                if (Environment.OSVersion.Platform == PlatformID.MacOSX)
                {
                    _webRequest.Headers["X-Appweb-Chunk-Transfer"] = "off";
                }
            }

            public IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
            {
                return _webRequest.BeginGetRequestStream(callback, state);
            }

            public string TransformPostData(string postData)
            {
                // Each added field ends with &, so the caller's data follows on directly. For
                // example, RedirectTarget=h& plus x=1 gives RedirectTarget=h&x=1. The buffer is
                // appended to, so a second call would repeat the caller's data.
                _additionalPostData.Append(postData);
                return _additionalPostData.ToString();
            }

            public Stream EndGetRequestStream(IAsyncResult asyncResult)
            {
                return _webRequest.EndGetRequestStream(asyncResult);
            }

            public IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
            {
                return _webRequest.BeginGetResponse(callback, state);
            }

            public string EndGetResponse(IAsyncResult asyncResult)
            {
                // The cast to HttpWebResponse relies on the request having been created for an
                // http URI.
                var response = (HttpWebResponse)_webRequest.EndGetResponse(asyncResult);
                string responseData = null;
                using (Stream responseStream = response.GetResponseStream())
                {
                    // The charset check is a case-insensitive substring match on the content type.
                    // Any response that does not mention utf-8 is decoded as UTF-16
                    // (Encoding.Unicode).
                    bool useUtf8 = response.ContentType.IndexOf("utf-8", StringComparison.InvariantCultureIgnoreCase) != -1;
                    using (var reader = new StreamReader(responseStream, useUtf8 ? Encoding.UTF8 : Encoding.Unicode))
                    {
                        responseData = reader.ReadToEnd();
                    }

                }
                return responseData;
            }

            public void Abort()
            {
                _webRequest.Abort();
            }

            public void AddPostInput(string name, string value)
            {
                // Only the value is URL-encoded. Names come from the factory's constants, which
                // contain letters only, so they are appended as they are.
                string postValue = HttpUtility.UrlEncode(value);
                _additionalPostData.AppendFormat("{0}={1}&", name, postValue);
            }

            public void AddPostInput(string name, bool value)
            {
                AddPostInput(name, value.ToString());
            }
        }
    }
}
