using System;
using System.IO;
using System.Threading.Tasks;
using Stubs;
using telravik.auth.client;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Hosts the stand-in server in-process on port 3580, where ProxyRequestFactory looks for the proxy.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public static readonly Uri Host = new Uri("http://localhost:3580/");

        private readonly AuthServer _server = new AuthServer(Host.Port, Path.Combine(AppContext.BaseDirectory, "authdb.xml"));

        public ServerFixture()
        {
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// Subscribes to a completion event, starts the call and returns the event's arguments.
        /// </summary>
        public static T Wait<T>(Action<EventHandler<T>> subscribe, Action start)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            // The handler is attached before start runs, so an event raised at once is not missed;
            // TrySetResult ignores any later raise instead of throwing.
            subscribe((sender, e) => done.TrySetResult(e));
            start();
            // A missing event fails the test after 20 seconds instead of hanging it.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(20)), "the completion event was not raised");
            return done.Task.Result;
        }

        public static NIAuthenticator Login(string username, string password)
        {
            NIAuthenticator auth = new NIAuthenticator(Host);
            // The authenticator is returned whatever the login's HTTP code was, so callers check
            // LoggedIn themselves.
            Wait<LoginCompletedEventArgs>(h => auth.LoginCompleted += h, () => auth.LoginAsync(username, password));
            return auth;
        }
    }

    /// <summary>
    /// xUnit creates one ServerFixture for all tests in the "server" collection and disposes it
    /// after they finish, so they share a single listening port.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
