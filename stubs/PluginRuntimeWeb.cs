// Stand-in for the browser plug-in runtime's web API (System.Net.Browser, System.Windows.Browser),
// which exists only inside that runtime: each member hands on to the .NET class that does the work.
using System;
using System.Net;

namespace System.Net.Browser
{
    public static class WebRequestCreator
    {
        public static IWebRequestCreate ClientHttp { get; } = new ClientHttpCreator();

        private class ClientHttpCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.Create(uri);
            }
        }
    }
}

namespace System.Windows.Browser
{
    public static class HttpUtility
    {
        public static string UrlEncode(string value)
        {
            return WebUtility.UrlEncode(value);
        }
    }
}
