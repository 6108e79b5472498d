using System.Net;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>
    /// Reads the HTTP status of a web service response.
    /// </summary>
    public static class WebResponseExtensions
    {
        /// <summary>
        /// The response's HTTP status code, or <see cref="HttpStatusCode.ServiceUnavailable"/> when
        /// there is no HTTP response at all (the service could not be reached).
        /// </summary>
        public static HttpStatusCode GetStatusCode(this WebResponse response)
        {
            HttpWebResponse httpResponse = response as HttpWebResponse;
            return httpResponse != null ? httpResponse.StatusCode : HttpStatusCode.ServiceUnavailable;
        }
    }
}
