using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using System.IO;

using NationalInstruments.Security.Authentication.Client;

namespace telravik.auth.client
{
   /// <summary>Client side web service invocation helper class.
   /// <remarks>
   /// <para>This class is made available as a convenience for TELRAVIK Authentication Silverlight developers. It provides
   /// simple methods to access TELRAVIK Authentication user and group state via the TELRAVIK Authentication Web Service.
   /// </para>
   /// </remarks>
   /// </summary>
   [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class NIAuthSvcClient
    {
        private NIAuthenticator _niauth;

        /// <summary>
        /// Initializes a new instance of the <see cref="NIAuthSvcClient"/> class.
        /// </summary>
        /// <param name="niauth">The <see cref="NIAuthenticator"/> instance the web service should use for
        /// communications and authentication.</param>
        public NIAuthSvcClient(NIAuthenticator niauth)
        {
            _niauth = niauth;
        }

        #region Helper types

        /// <summary>
        /// Stores state and data for async HTTP requests and completion callbacks.
        /// </summary>
        private class RequestState
        {
            public Object userState;
            public WebRequest request;
            public ReadCompletedEventHandler callback;
            public System.Threading.SendOrPostCallback readCompletedCallback;
        }

        #endregion

        #region Event handling
        public event EventHandler<GetUserCompletedEventArgs> GetUserCompleted;
        public event EventHandler<GetUsersCompletedEventArgs> GetUsersCompleted;
        public event EventHandler<GetGroupsCompletedEventArgs> GetGroupsCompleted;
        public event EventHandler<GetPermissionsCompletedEventArgs> GetPermissionsCompleted;
        public event EventHandler<GetAuthDBCompletedEventArgs> GetAuthDBCompleted;
        public event EventHandler<SetAuthDBCompletedEventArgs> SetAuthDBCompleted;
        public event EventHandler<SetUserCompletedEventArgs> SetUserCompleted;
        public event EventHandler<GetUserGroupsCompletedEventArgs> GetUserGroupsCompleted;

        /// <summary>
        /// Invokes the Read Completed callback from the original thread.
        /// </summary>
        /// <param name="state">The object containing the event arguments to pass to the callback function.</param>
        private void OnReadCompleted(object state)
        {
            ReadCompletedEventArgs eventArgs = state as ReadCompletedEventArgs;
            (eventArgs.UserState as RequestState).callback.Invoke(this, eventArgs);
        }
        #endregion

        #region Static utility methods

        private static void RequestCallback(IAsyncResult result)
        {
            RequestState state = result.AsyncState as RequestState;
            WebResponse response = null;
            Exception e = null;
            try
            {
                response = state.request.EndGetResponse(result);
            }
            catch (WebException we)
            {
                e = we;
                response = we.Response;
            }
            catch (Exception ex)
            {
                e = ex;
            }

            state.readCompletedCallback(new ReadCompletedEventArgs(e, response, state));
        }
        #endregion

        #region GetUser

        /// <summary>
        /// Initiates an asynchronous HTTP Web request to query for a named user.
        /// </summary>
        /// <param name="username">The string representing the name of the user to query.</param>
        public void GetUserAsync(string username)
        {
           GetUserAsync(username, null);
        }

        /// <summary>
        /// Initiates an asynchronous HTTP Web request to query for a named user.
        /// </summary>
        /// <param name="username">The string representing the name of the user to query.</param>
        /// <param name="userToken">The user-defined token to pass to the invoked callback.</param>
        public void GetUserAsync(string username, object userToken)
        {
            // Create a url-encoded query of the form "LVWSAuthSvc/GetUser?username=joe"
            UriBuilder uri = new UriBuilder(_niauth.Host);
            uri.Path = "LVWSAuthSvc/GetUser";
            uri.Query = "username=" + System.Windows.Browser.HttpUtility.UrlEncode(username);

            DoRequest(uri.Uri, userToken, delegate(object sender, ReadCompletedEventArgs e)
            {
                this.OpCompletedCallback<User, GetUserCompletedEventArgs>(sender, e,
                    (User data, System.Net.HttpStatusCode code) => { return new GetUserCompletedEventArgs(data, code, userToken); }, GetUserCompleted);
            });
        }
        #endregion

        #region GetUsers

        /// <summary>
        /// Initiates an asynchronous HTTP Web request to query for the list of users.
        /// </summary>
        public void GetUsersAsync()
        {
           GetUsersAsync(null);
        }

      /// <summary>
      /// Initiates an asynchronous HTTP Web request to query for the list of users.
      /// </summary>
      /// <param name="userToken">The user-defined token to pass to the invoked callback.</param>
        public void GetUsersAsync(object userToken)
        {
            UriBuilder uri = new UriBuilder(_niauth.Host);
            uri.Path = "LVWSAuthSvc/GetUsers";
            
            DoRequest(uri.Uri, userToken, delegate(object sender, ReadCompletedEventArgs e)
                {
                    this.OpCompletedCallback<UserCollection, GetUsersCompletedEventArgs>(sender, e, 
                        (UserCollection data, System.Net.HttpStatusCode code) => { return new GetUsersCompletedEventArgs(data, code, userToken); }, GetUsersCompleted);
                });
        }
        #endregion

        #region GetGroups

        /// <summary>
        /// Initiates an asynchronous HTTP Web request to query for the list of user groups.
        /// </summary>
        public void GetGroupsAsync()
        {
           GetGroupsAsync(null);
        }

      /// <summary>
      /// Initiates an asynchronous HTTP Web request to query for the list of user groups.
      /// </summary>
      /// <param name="userToken">The user-defined token to pass to the invoked callback.</param>
        public void GetGroupsAsync(Object userToken)
        {
            UriBuilder uri = new UriBuilder(_niauth.Host);
            uri.Path = "LVWSAuthSvc/GetGroups";

            DoRequest(uri.Uri, userToken, delegate(object sender, ReadCompletedEventArgs e)
                {
                    this.OpCompletedCallback<GroupCollection, GetGroupsCompletedEventArgs>(sender, e,
                        (GroupCollection data, System.Net.HttpStatusCode code) => { return new GetGroupsCompletedEventArgs(data, code, userToken); }, GetGroupsCompleted);
                });
        }
        #endregion

        #region GetPermissions

        /// <summary>
        /// Initiates an asynchronous HTTP Web request to query for the list of permissions.
        /// </summary>
        public void GetPermissionsAsync()
        {
            GetPermissionsAsync(null);
        }

      /// <summary>
      /// Initiates an asynchronous HTTP Web request to query for the list of permissions.
      /// </summary>
      /// <param name="userToken">The user-defined token to pass to the invoked callback.</param>
        public void GetPermissionsAsync(Object userToken)
        {
            UriBuilder uri = new UriBuilder(_niauth.Host);
            uri.Path = "LVWSAuthSvc/GetPermissions";

            DoRequest(uri.Uri, userToken, delegate(object sender, ReadCompletedEventArgs e)
                {
                    this.OpCompletedCallback<PermissionCollection, GetPermissionsCompletedEventArgs>(sender, e,
                        (PermissionCollection data, System.Net.HttpStatusCode code) => { return new GetPermissionsCompletedEventArgs(data, code, userToken); }, GetPermissionsCompleted);
                });
        }
        #endregion

        #region GetAuthDB
        /// <summary>
        /// Initiates an asynchronous HTTP Web request to query for the complete TELRAVIK Authentication DB
        /// using the <see cref="GetAuthDB" /> Web Service method.
        /// </summary>
        public void GetAuthDBAsync()
        {
            GetAuthDBAsync(null);
        }

      /// <summary>
      /// Initiates an asynchronous HTTP Web request to query for the complete TELRAVIK Authentication DB
      /// using the <see cref="GetAuthDB" /> Web Service method.
      /// </summary>
      /// <param name="userToken">The user-defined token to pass to the invoked callback.</param>
        public void GetAuthDBAsync(Object userToken)
        {
            UriBuilder uri = new UriBuilder(_niauth.Host);
            uri.Path = "LVWSAuthSvc/GetAuthDB";

            DoRequest(uri.Uri, userToken, delegate(object sender, ReadCompletedEventArgs args)
                {
                    this.OpCompletedCallback<AuthDB, GetAuthDBCompletedEventArgs>(sender, args,
                        (AuthDB data, System.Net.HttpStatusCode code) => { return new GetAuthDBCompletedEventArgs(data, code, userToken); }, GetAuthDBCompleted);
                });
        }
        #endregion
        #region SetAuthDB

        /// <summary>
        /// Initiates an asynchronous HTTP Web request to set the TELRAVIK Authentication DB using the
        /// <see cref="SetAuthDB" /> Web Service method. 
        /// 
        /// <remarks>
        /// A WebException error with StatusCode 401(Unauthorized) will be returned if the 
        /// calling user is not a logged-in administrator. Neither the existing authAdmin user name nor password
        /// may be changed in the supplied authDB file. Doing so will result in a WebException with 
        /// StatusCode 400(BadRequest).
        /// </remarks>
        /// </summary>
        /// <param name="users">The users collection.</param>
        /// <param name="groups">The groups collection.</param>
        /// <param name="permissions">The permissions collection.</param>
        public void SetAuthDBAsync(UserCollection users, GroupCollection groups, PermissionCollection permissions)
        {
            SetAuthDBAsync(users, groups, permissions, null);
        }
        #endregion

        #region SetUser

        /// <summary>
        /// Initiates an asynchronous HTTP Web request to set properties of the currently logged-in user.
        /// This can be used to change a user's current password, to add or remove a user from groups,
        /// and to change various preferences.
        /// </summary>
        /// <param name="user"> a <see cref="User" /> with an updated properties list.</param>
        public void SetUserAsync(User user)
        {
            SetUserAsync(user, null);
        }

        /// <summary>
        /// Initiates an asynchronous HTTP Web request to set properties of the currently logged-in user.
        /// This can be used to change a user's current password, to add or remove a user from groups,
        /// and to change various preferences.
        /// </summary>
        /// <param name="user">A <see cref="User" /> with an updated properties list.</param>
        /// <param name="userToken">The user-defined token to pass to the invoked callback.</param>
        public void SetUserAsync(User user, object userToken)
        {
            Uri uri = new UriBuilder(_niauth.Host) { Path = "LVWSAuthSvc/SetUser" }.Uri;
            WebRequest request = CreateWebRequest(uri);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            request.BeginGetRequestStream(new AsyncCallback((IAsyncResult ar) =>
            {
                RequestState state = ar.AsyncState as RequestState;
                Stream stream = state.request.EndGetRequestStream(ar);

                using (StreamWriter writer = new StreamWriter(stream))
                {
                    bool encrypt = !_niauth.Host.Scheme.Equals("https") && _niauth.LoggedIn;
                    byte[] key = null;
                    byte[] iv = null;
                    byte[] x = encrypt ? GenerateSalt(16) : null;
                    if (encrypt)
                    {
                        GetKeyAndIV(x, out key, out iv);
                    }
                    writer.Write("username=" + System.Windows.Browser.HttpUtility.UrlEncode(_niauth.Username));
                    writer.Write("&user=");
                    if (encrypt)
                    {
                        writer.Write(NIAuthenticator.ToBase64URLString(EncryptData<User>(user, key, iv)));
                    }
                    else
                    {
                        StringWriter u = new StringWriter();
                        new XmlSerializer(typeof(User)).Serialize(u, user);
                        writer.Write(System.Windows.Browser.HttpUtility.UrlEncode(u.ToString()));
                    }

                    if (encrypt)
                    {
                        writer.Write("&x=" + NIAuthenticator.ToBase64URLString(x));
                    }
                }

                state.request.BeginGetResponse(new AsyncCallback(result =>
                {
                    HttpStatusCode resultCode = HttpStatusCode.OK;
                    WebException exception = null;
                    try
                    {
                        using (WebResponse response = state.request.EndGetResponse(result))
                        {
                            resultCode = response.GetStatusCode();
                        }
                    }
                    catch (WebException ex)
                    {
                        exception = ex;
                        resultCode = exception.Response.GetStatusCode();
                    }

                    if (SetUserCompleted != null)
                    {
                        SetUserCompleted(this, new SetUserCompletedEventArgs(exception, resultCode, _niauth.Username, state.userState));
                    }

                }), null);
            }), new RequestState { request = request, userState = userToken });
        }
        #endregion

        #region GetUserGroups

        /// <summary>
        /// Initiates an asynchronous HTTP Web request to query for the list of the logged-in user's groups.
        /// </summary>
        public void GetUserGroupsAsync()
        {
            GetUserGroupsAsync("", null);
        }

        public void GetUserGroupsAsync(Object token)
        {
            GetUserGroupsAsync("", token);
        }

        /// <summary>
        /// Initiates an asynchronous HTTP Web request to query for the list of a user's groups.
        /// </summary>
        public void GetUserGroupsAsync(string username)
        {
            GetUserGroupsAsync(username, null);
        }

        /// <summary>
        /// Initiates an asynchronous HTTP Web request to query for the list of a user's groups.
        /// </summary>
        public void GetUserGroupsAsync(string username, object token)
        {
            Uri uri = new UriBuilder(_niauth.Host) 
            { 
                Path = "LVWSAuthSvc/GetUserGroups", 
                Query = string.IsNullOrWhiteSpace(username) ? "" : "username=" + System.Windows.Browser.HttpUtility.UrlEncode(username) 
            }.Uri;
            WebRequest request = CreateWebRequest(uri);

            request.BeginGetResponse(new AsyncCallback((IAsyncResult ar) =>
                {
                    RequestState state = ar.AsyncState as RequestState;
                    HttpStatusCode resultCode = HttpStatusCode.OK;
                    Exception exception = null;
                    GroupCollection readGroups = null;
                    try
                    {
                       WebResponse response = state.request.EndGetResponse(ar);

                       using (Stream stream = response.GetResponseStream())
                       {
                          XmlSerializer serializer = new XmlSerializer(typeof(GroupCollection));
                          readGroups = serializer.Deserialize(stream) as GroupCollection;
                       }
                    }
                    catch (WebException ex)
                    {
                        exception = ex;
                        resultCode = ex.Response.GetStatusCode();
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        // This could be that the user should actually just have groups [],
                        // and the server is behind in implementing that. After all NIAuth SP2's
                        // GetUserGroups doesn't do this.
                        resultCode = HttpStatusCode.NotFound;
                    }

                    if (GetUserGroupsCompleted != null)
                    {
                        GetUserGroupsCompleted(this, new GetUserGroupsCompletedEventArgs(exception,
                            resultCode, string.IsNullOrWhiteSpace(username) ? _niauth.Username : username,
                            readGroups != null ? readGroups.Group : null, state.userState));
                    }
                }), new RequestState { request = request, userState = token });
        }
        #endregion

        #region SetAuthDB_Impl

        private byte[] GenerateSalt(int len)
        {
            byte[] result = new byte[len];
            new RNGCryptoServiceProvider().GetBytes(result);
            return result;
        }

        private void GetKeyAndIV(byte[] x, out byte[] key, out byte[] IV)
        {
            // Use master password key so that the server can use a single key
            key = new byte[24];
            Array.Copy(_niauth.Key, key, key.Length);
            Rfc2898DeriveBytes randProvider = new Rfc2898DeriveBytes(
               Convert.ToBase64String(_niauth.Key),
               NIAuthenticator.JoinArrays(NIAuthenticator.JoinArrays(_niauth.Salt, Encoding.UTF8.GetBytes("$")), x)
            );
            IV = randProvider.GetBytes(16);
        }

        private byte[] EncryptData<T>(T data, byte[] key, byte[] iv)
        {
            MemoryStream memStream;
            using (AesManaged aesProvider = new AesManaged { Key = key, IV = iv })
            using (memStream = new MemoryStream())
            using (CryptoStream cryptoStream = new CryptoStream(memStream, aesProvider.CreateEncryptor(), CryptoStreamMode.Write))
            using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(streamWriter, data);
            }
            return memStream.ToArray();
        }

        public void SetAuthDBAsync(UserCollection users, GroupCollection groups, PermissionCollection permissions, object userToken)
        {
            Uri uri = new UriBuilder(_niauth.Host) { Path = "LVWSAuthSvc/SetAuthDB" }.Uri;
            WebRequest request = CreateWebRequest(uri);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            
            request.BeginGetRequestStream(new AsyncCallback((IAsyncResult ar) =>
            {
                RequestState state = ar.AsyncState as RequestState;
                Stream stream = state.request.EndGetRequestStream(ar);

                using (StreamWriter writer = new StreamWriter(stream))
                {
                    bool encrypt = !_niauth.Host.Scheme.Equals("https") && _niauth.LoggedIn;
                    byte[] key = null;
                    byte[] iv = null;
                    byte[] x = encrypt ? GenerateSalt(16) : null;
                    if (encrypt)
                    {
                        GetKeyAndIV(x, out key, out iv);
                    }
                    writer.Write("permissions=");
                    if (encrypt)
                    {
                        writer.Write(NIAuthenticator.ToBase64URLString(EncryptData<PermissionCollection>(permissions, key, iv)));
                        writer.Write("&users=");
                        writer.Write(NIAuthenticator.ToBase64URLString(EncryptData<UserCollection>(users, key, iv)));
                        writer.Write("&groups=");
                        writer.Write(NIAuthenticator.ToBase64URLString(EncryptData<GroupCollection>(groups, key, iv)));
                    }
                    else
                    {
                        using (StringWriter p = new StringWriter())
                        {
                            new XmlSerializer(typeof(PermissionCollection)).Serialize(p, permissions);
                            writer.Write(System.Windows.Browser.HttpUtility.UrlEncode(p.ToString()));
                        }
                        writer.Write("&users=");
                        using (StringWriter p = new StringWriter())
                        {
                            new XmlSerializer(typeof(UserCollection)).Serialize(p, users);
                            writer.Write(System.Windows.Browser.HttpUtility.UrlEncode(p.ToString()));
                        }
                        writer.Write("&groups=");
                        using (StringWriter p = new StringWriter())
                        {
                            new XmlSerializer(typeof(GroupCollection)).Serialize(p, groups);
                            writer.Write(System.Windows.Browser.HttpUtility.UrlEncode(p.ToString()));
                        }
                    }
                    if (encrypt)
                    {
                        writer.Write("&x=" + NIAuthenticator.ToBase64URLString(x));
                    }
                }

                state.request.BeginGetResponse(new AsyncCallback(result =>
                    {
                        HttpStatusCode resultCode = HttpStatusCode.OK;
                        Exception exception = null;
                        try
                        {
                            WebResponse response = (result.AsyncState as RequestState).request.EndGetResponse(result);
                            if (response != null)
                            {
                                resultCode = response.GetStatusCode();
                                response.Close();
                            }
                            else
                            {
                                resultCode = HttpStatusCode.ServiceUnavailable;
                            }
                        }
                        catch (WebException webEx)
                        {
                            exception = webEx;
                            resultCode = webEx.Response.GetStatusCode();
                        }
                        catch (Exception e)
                        {
                            exception = e;
                            resultCode = HttpStatusCode.ServiceUnavailable;
                        }

                        if (SetAuthDBCompleted != null)
                        {
                            SetAuthDBCompleted(this, new SetAuthDBCompletedEventArgs(exception, resultCode, (result.AsyncState as RequestState).userState));
                        }
                    }), new RequestState { request = state.request, userState = state.userState });
            }), new RequestState { request = request, userState = userToken });
        }
        #endregion

        #region Read response helper methods
        private void OpCompletedCallback<DataT, EventArgsT>(object sender, ReadCompletedEventArgs e,
                    Func<DataT,HttpStatusCode, EventArgsT> eventArgsCreator, EventHandler<EventArgsT> handler) where DataT : class where EventArgsT:EventArgs
        {
            DataT result = default(DataT);
            HttpStatusCode resultCode = handleError(e.Error);
            if (resultCode == HttpStatusCode.OK)
            {
                try
                {
                    string resultData = "";
                    using (Stream stream = e.Response.GetResponseStream())
                    {
                        if (_niauth.LoggedIn && !_niauth.Host.Scheme.Equals("https"))
                        {
                            string header = e.Response.Headers["X-TELRAVIK-AUTH-PARAMS"];
                            if (!string.IsNullOrEmpty(header))
                            {
                                string x = null;
                                string[] parts = header.Split(new string[] { ",", }, StringSplitOptions.None);
                                if (parts.Length == 1)
                                {
                                    string[] pair = parts[0].Split(new string[] { "=" }, StringSplitOptions.None);
                                    if (pair.Length > 2)
                                    {
                                        for (int j = 2; j < pair.Length; ++j)
                                        { 
                                            pair[1] = pair[1] + "=" + pair[j];
                                        }
                                    }
                                    if (pair[0].Equals("x"))
                                    {
                                        x = pair[1];
                                    }
                                }
                                if (x != null)
                                {
                                    using (AesManaged aesProvider = new AesManaged())
                                    {
                                        byte[] key = null;
                                        byte[] iv = null;
                                        GetKeyAndIV(Convert.FromBase64String(x), out key, out iv);
                                        aesProvider.Key = key;
                                        aesProvider.IV = iv;
                                        using (CryptoStream decryptStream = new CryptoStream(stream, aesProvider.CreateDecryptor(), CryptoStreamMode.Read))
                                        using (StreamReader reader = new StreamReader(decryptStream))
                                        {
                                            resultData = reader.ReadToEnd();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            resultData = new StreamReader(stream).ReadToEnd();
                        }
                        if (string.IsNullOrEmpty(resultData))
                        {
                            result = null;
                            resultCode = HttpStatusCode.InternalServerError;
                        }
                        else
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(DataT));
                            result = serializer.Deserialize(new StringReader(resultData)) as DataT;
                        }
                    }
                }
                catch (Exception)
                {
                    resultCode = HttpStatusCode.InternalServerError;
                }
            }

            if (handler != null)
            {
                handler(this, eventArgsCreator(result, resultCode));
            }
        }
        #endregion

        #region Web request helper methods

        /// <summary>
        /// Creates a web request to the specified URI, using the NIAuthenticator's credentials if one is set.
        /// </summary>
        private WebRequest CreateWebRequest(Uri uri)
        {
            WebRequest request = _niauth != null ? _niauth.CreateWebRequest(uri) :
                System.Net.Browser.WebRequestCreator.ClientHttp.Create(uri);
            request.Headers["X-Appweb-Chunk-Transfer"] = "off";
            return request;
        }

      /// <summary>
      /// Executes a web request on a different thread. If any exceptions are encountered,
      /// handle them appropriately and pass the response to the given callback.
      /// </summary>
      /// <param name="uri">The resource to access.</param>
      /// <param name="userToken">The user token that will be given to the callback.</param>
      /// <param name="callback">The method to call once the response has been received.</param>
        private void DoRequest(Uri uri, Object userToken, ReadCompletedEventHandler callback)
        {
            WebRequest req = CreateWebRequest(uri);
            req.BeginGetResponse(new AsyncCallback(RequestCallback),
                new RequestState { userState = userToken, callback = callback, request = req,
                    readCompletedCallback = new System.Threading.SendOrPostCallback(OnReadCompleted) });
        }

        /// <summary>
        /// Gets the <see cref="System.Net.HttpStatusCode"/> out of the <see cref="WebException"/> if there
        /// was an issue getting a response, or <see cref="HttpStatusCode.OK"/> if there was no problem and
        /// the exception is null.
        /// </summary>
        /// <remarks>Can be used on the <see cref="ReadCompletedEventArgs.Error"/> to detect any failed
        /// HTTP operations in the handling of an async request (useful when set up using a custom
        /// callback from <see cref="DoRequest"/>.</remarks>
        private HttpStatusCode handleError(Exception e)
        {
           if (e != null && e is WebException) // Treat WebException as a special case based on the content of the response
           {
               return (e as WebException).Response.GetStatusCode();
           }
           else return HttpStatusCode.OK;
        }

        #endregion
    }
}
