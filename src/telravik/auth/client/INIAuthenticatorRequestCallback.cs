/*
 * Lets an implementer begin getting a WebRequest's request stream or response asynchronously,
 * using the IAsyncResult, callback and state pattern.
 */
using System;
using System.Net;

namespace telravik.auth.client
{
    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    internal interface INIAuthenticatorRequestCallback
    {
        IAsyncResult BeginGetRequestStream(System.Net.WebRequest request, AsyncCallback callback, object state);

        IAsyncResult BeginGetResponse(WebRequest request, AsyncCallback callback, object state);
    }
}
