using System.ComponentModel;
using System.Net;

namespace telravik.auth.client
{
    /// <summary>
    /// This class is deprecated, use <see cref="NationalInstruments.Security.Authentication.Client.OpCompletedEventArgs"/> instead.
    /// </summary>
    [System.Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class OpCompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        /// <summary>
        /// This constructor is deprecated.
        /// </summary>
        public OpCompletedEventArgs(HttpStatusCode code, object userState) : base(null, false, userState)
        {
            // Passing null and false to the base means Error is always null and Cancelled always
            // false, so callers must read Code to tell success from failure.
            this.Code = code;
            // Data starts as the default of T; only derived classes can set it, through the
            // protected setter.
            this.Data = default(T);
        }

        /// <summary>
        /// The HTTP code for this operation.
        /// </summary>
        public HttpStatusCode Code { get; protected set; }
        
        /// <summary>
        /// The data returned by this operation.
        /// </summary>
        public T Data { get; protected set; }
    }
}
