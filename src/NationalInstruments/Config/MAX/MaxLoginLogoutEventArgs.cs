/*
 * Turns a completion result from telravik.auth.client into standard async-completed event
 * arguments, copying its HTTP status code and data and passing its user state through, with no
 * error and no cancellation.
 */
using System.ComponentModel;
using System.Net;

namespace NationalInstruments.Config.MAX
{
    public class MaxLoginLogoutEventArgs : AsyncCompletedEventArgs
    {
        public MaxLoginLogoutEventArgs(telravik.auth.client.OpCompletedEventArgs<object> args)
            : base(null, false, args.UserState)
        {
            this.Code = args.Code;
            this.Data = args.Data;
        }


        public HttpStatusCode Code
        {
            get;
            protected set;
        }

        public object Data
        {
            get;
            protected set;
        }
    }
}
