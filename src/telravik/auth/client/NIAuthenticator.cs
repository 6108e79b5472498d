using System;
using System.IO;
using System.Net;
using System.Net.Browser;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Browser;

using NationalInstruments.Security.Authentication.Client;

namespace telravik.auth.client
{
    /// <summary>
    /// Logs a user in to and out of the TELRAVIK Authentication Web Service at <see cref="Host"/>,
    /// and keeps the session (cookie, key and salt) that <see cref="NIAuthSvcClient"/> sends its requests with.
    /// </summary>
    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class NIAuthenticator : INIAuthenticatorRequestCallback
    {
        private CookieContainer _cookies = new CookieContainer();

        /// <summary>
        /// Initializes a new instance of the <see cref="NIAuthenticator"/> class.
        /// </summary>
        /// <param name="host">The address of the web server hosting the authentication service.</param>
        public NIAuthenticator(Uri host)
        {
            Host = host;
        }

        public event EventHandler<LoginCompletedEventArgs> LoginCompleted;
        public event EventHandler<LogoutCompletedEventArgs> LogoutCompleted;

        public Uri Host { get; private set; }

        /// <summary>
        /// The user name of the last login.
        /// </summary>
        public string Username { get; private set; }

        /// <summary>
        /// The password of the last login.
        /// </summary>
        public string Password { get; private set; }

        public bool LoggedIn { get; private set; }

        /// <summary>
        /// The session key: SHA-256 of the logged-in user's password.
        /// </summary>
        public byte[] Key { get; private set; }

        /// <summary>
        /// The session salt the service answered the login with.
        /// </summary>
        public byte[] Salt { get; private set; }

        public void LoginAsync(string username, string password)
        {
            LoginAsync(username, password, null);
        }

        /// <summary>
        /// Initiates an asynchronous login; <see cref="LoginCompleted"/> reports the HTTP code.
        /// </summary>
        public void LoginAsync(string username, string password, object userToken)
        {
            Username = username;
            Password = password;
            string form = "username=" + HttpUtility.UrlEncode(username) + "&password=" + HttpUtility.UrlEncode(password);
            Post("LVWSAuthSvc/Login", form, (HttpStatusCode code, string body) =>
            {
                LoggedIn = code == HttpStatusCode.OK;
                Key = LoggedIn ? SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password)) : null;
                Salt = LoggedIn ? Convert.FromBase64String(body) : null;
                if (LoginCompleted != null)
                {
                    LoginCompleted(this, new LoginCompletedEventArgs(code, userToken));
                }
            });
        }

        public void LogoutAsync()
        {
            LogoutAsync(null);
        }

        /// <summary>
        /// Initiates an asynchronous logout; <see cref="LogoutCompleted"/> reports the HTTP code.
        /// </summary>
        public void LogoutAsync(object userToken)
        {
            Post("LVWSAuthSvc/Logout", "", (HttpStatusCode code, string body) =>
            {
                if (code == HttpStatusCode.OK)
                {
                    LoggedIn = false;
                    Password = null;
                    Key = null;
                    Salt = null;
                }
                if (LogoutCompleted != null)
                {
                    LogoutCompleted(this, new LogoutCompletedEventArgs(code, userToken));
                }
            });
        }

        /// <summary>
        /// Creates a web request to the given URI that carries this authenticator's session cookie.
        /// </summary>
        public WebRequest CreateWebRequest(Uri uri)
        {
            WebRequest request = WebRequestCreator.ClientHttp.Create(uri);
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.CookieContainer = _cookies;
            }
            return request;
        }

        /// <summary>
        /// Base64 with the URL-safe alphabet ('-' and '_') and no '=' padding.
        /// </summary>
        public static string ToBase64URLString(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// The bytes of a followed by the bytes of b.
        /// </summary>
        public static byte[] JoinArrays(byte[] a, byte[] b)
        {
            byte[] result = new byte[a.Length + b.Length];
            Array.Copy(a, result, a.Length);
            Array.Copy(b, 0, result, a.Length, b.Length);
            return result;
        }

        /// <summary>
        /// POSTs a url-encoded form to the service and hands the HTTP code and response text on.
        /// </summary>
        private void Post(string path, string form, Action<HttpStatusCode, string> completed)
        {
            INIAuthenticatorRequestCallback callback = this;
            WebRequest request = CreateWebRequest(new UriBuilder(Host) { Path = path }.Uri);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            callback.BeginGetRequestStream(request, new AsyncCallback((IAsyncResult ar) =>
            {
                using (StreamWriter writer = new StreamWriter(request.EndGetRequestStream(ar)))
                {
                    writer.Write(form);
                }

                callback.BeginGetResponse(request, new AsyncCallback(result =>
                {
                    HttpStatusCode code;
                    string body = null;
                    try
                    {
                        using (WebResponse response = request.EndGetResponse(result))
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            code = response.GetStatusCode();
                            body = reader.ReadToEnd();
                        }
                    }
                    catch (WebException ex)
                    {
                        code = ex.Response.GetStatusCode();
                    }
                    completed(code, body);
                }), null);
            }), null);
        }

        IAsyncResult INIAuthenticatorRequestCallback.BeginGetRequestStream(WebRequest request, AsyncCallback callback, object state)
        {
            return request.BeginGetRequestStream(callback, state);
        }

        IAsyncResult INIAuthenticatorRequestCallback.BeginGetResponse(WebRequest request, AsyncCallback callback, object state)
        {
            return request.BeginGetResponse(callback, state);
        }
    }
}
