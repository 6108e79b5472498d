/*
 * These tests drive the proxy request factory against the shared server fixture. Each test builds
 * a factory over a framework object with fixed device state, creates a request, sends post data
 * through Send and checks the text the proxy answers with.
 */
using System;
using System.IO;
using System.Net;
using NationalInstruments.Config.MAX;
using NationalInstruments.SystemApi;
using telravik.auth.client;
using Xunit;
using static Security.Tests.ServerFixture;

namespace Security.Tests
{
    /// <summary>
    /// Tests in the "server" collection run one after another rather than in parallel.
    /// </summary>
    [Collection("server")]
    public class ProxyRequestFactoryTests
    {
        // What a caller does: write the transformed post data, then read the proxy's text.
        private static string Send(IRequest request, string data)
        {
            // The writer is disposed before the response is requested, so the post data is flushed
            // and the stream closed first.
            using (StreamWriter writer = new StreamWriter(request.EndGetRequestStream(request.BeginGetRequestStream(null, null))))
            {
                writer.Write(request.TransformPostData(data));
            }
            return request.EndGetResponse(request.BeginGetResponse(null, null));
        }

        private static ProxyRequestFactory Factory(NIAuthenticator auth, string macAddress)
        {
            // The ampersand in the lock password checks that it reaches the proxy unchanged.
            return new ProxyRequestFactory(new mxSysFramework
            {
                Authenticator = auth, TargetMacAddress = macAddress, IsTargetConnected = true, IsLocked = true, LockPassword = "a&b"
            });
        }

        [Fact]
        public void OpenRequestPostsDeviceStateAndCallerData()
        {
            // Fields come back one per line in a fixed order, with the caller's data last. The
            // credentials are empty for an authenticator that has not logged in.
            string answer = Send(Factory(new NIAuthenticator(Host), "00:80:2F:00:00:01").CreateOpenRequest("rt-target"), "Operation=List");
            Assert.Equal("RedirectTarget=rt-target\nTargetMacAddress=00:80:2F:00:00:01\nIsTargetConnected=True\nIsWebServerRunning=False\n"
                + "IsLocked=True\nLockPassword=a&b\nNIAuthUsername=\nNIAuthPassword=\nOperation=List\n", answer);

            // A null MAC address leaves the field out entirely rather than sending it empty.
            Assert.DoesNotContain("TargetMacAddress", Send(Factory(new NIAuthenticator(Host), null).CreateOpenRequest("rt-target"), "Operation=List"));
        }

        [Fact]
        public void AuthenticatedRequestNeedsTheUsersPassword()
        {
            Assert.Contains("NIAuthUsername=alice\n", Send(Factory(Login("alice", "wonderland"), null).CreateAuthenticatedRequest("rt-target"), "Operation=List"));

            IRequest refused = Factory(Login("alice", "wrong"), null).CreateAuthenticatedRequest("rt-target");
            // A wrong password makes the server refuse the request, which surfaces as a
            // WebException carrying the 401 response.
            WebException e = Assert.Throws<WebException>(() => Send(refused, "Operation=List"));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)e.Response).StatusCode);
        }

        [Fact]
        public void EncryptedRequestIsNotSupported()
        {
            // This throws when the request is created, before anything is sent.
            Assert.Throws<NotSupportedException>(() => Factory(new NIAuthenticator(Host), null).CreateEncryptedRequest("rt-target"));
        }
    }
}
