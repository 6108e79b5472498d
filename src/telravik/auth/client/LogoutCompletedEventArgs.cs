using System;
using System.Net;

namespace telravik.auth.client
{
    /// <summary>
    /// This class is deprecated, use <see cref="NationalInstruments.Security.Authentication.Client.LogoutCompletedEventArgs"/> instead.
    /// </summary>
    [System.Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class LogoutCompletedEventArgs : OpCompletedEventArgs<object>
    {
        /// <summary>
        /// This constructor is deprecated.
        /// </summary>
        public LogoutCompletedEventArgs(HttpStatusCode code, object userState): base(code, userState)
        {
        }
    }
}
