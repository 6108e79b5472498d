using System;
using System.ComponentModel;
using System.Net;

namespace telravik.auth.client
{
    /// <summary>
    /// Event data for a finished read: the error, if any, and the web response to read from.
    /// </summary>
    internal class ReadCompletedEventArgs : AsyncCompletedEventArgs
    {
        public ReadCompletedEventArgs(Exception error, WebResponse response, object userState)
            : base(error, false, userState)
        {
            Response = response;
        }

        /// <summary>
        /// The response received, or null when none came.
        /// </summary>
        public WebResponse Response { get; private set; }
    }
}
