/*
 * Event data for a finished user lookup, carrying the HTTP status and caller state through the
 * base class and the returned user through Data.
 */
using System;
using System.Net;
using NationalInstruments.Security.Authentication.Client;

namespace telravik.auth.client
{
   /// <summary>
   /// Event data provided by the NIAuthSvcClient.GetUserAsync callback.
   /// </summary>
   [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
   public class GetUserCompletedEventArgs : OpCompletedEventArgs<User>
    {
        public User User { get { return Data; } }

        public GetUserCompletedEventArgs(User u, HttpStatusCode code, Object userState)
            : base(code, userState)
        {
            // Null when the request or parsing failed, so callers should check the status first.
            Data = u;
        }
    }    
}
