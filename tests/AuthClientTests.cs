using System;
using System.Linq;
using System.Net;
using NationalInstruments.Config.MAX;
using telravik.auth.client;
using Xunit;
using static Security.Tests.ServerFixture;

namespace Security.Tests
{
    [Collection("server")]
    public class AuthClientTests
    {
        private static string[] Names(Principal[] principals)
        {
            return principals.Select(p => p.Name).ToArray();
        }

        [Fact]
        public void LoginAndLogout()
        {
            NIAuthenticator auth = new NIAuthenticator(Host);
            LoginCompletedEventArgs login = Wait<LoginCompletedEventArgs>(h => auth.LoginCompleted += h, () => auth.LoginAsync("alice", "wonderland", "token"));
            MaxLoginLogoutEventArgs relayed = new MaxLoginLogoutEventArgs(login);
            Assert.Equal(HttpStatusCode.OK, relayed.Code);
            Assert.Equal("token", relayed.UserState);
            Assert.True(auth.LoggedIn);
            Assert.Equal(16, auth.Salt.Length);

            LogoutCompletedEventArgs logout = Wait<LogoutCompletedEventArgs>(h => auth.LogoutCompleted += h, () => auth.LogoutAsync());
            Assert.Equal(HttpStatusCode.OK, logout.Code);
            Assert.False(auth.LoggedIn);
            // The session is gone on the server too: writing now is refused.
            NIAuthSvcClient client = new NIAuthSvcClient(auth);
            Assert.Equal(HttpStatusCode.Unauthorized, Wait<SetUserCompletedEventArgs>(h => client.SetUserCompleted += h,
                () => client.SetUserAsync(new User { Name = "alice" })).Code);
        }

        [Fact]
        public void FailuresReportTheirCode()
        {
            NIAuthenticator wrong = new NIAuthenticator(Host);
            Assert.Equal(HttpStatusCode.Unauthorized, Wait<LoginCompletedEventArgs>(h => wrong.LoginCompleted += h, () => wrong.LoginAsync("alice", "wrong")).Code);
            Assert.False(wrong.LoggedIn);

            NIAuthenticator nobody = new NIAuthenticator(new Uri("http://localhost:1/"));
            Assert.Equal(HttpStatusCode.ServiceUnavailable, Wait<LoginCompletedEventArgs>(h => nobody.LoginCompleted += h, () => nobody.LoginAsync("alice", "wonderland")).Code);
            NIAuthSvcClient unreachable = new NIAuthSvcClient(nobody);
            GetAuthDBCompletedEventArgs noDB = Wait<GetAuthDBCompletedEventArgs>(h => unreachable.GetAuthDBCompleted += h, () => unreachable.GetAuthDBAsync());
            Assert.Equal(HttpStatusCode.ServiceUnavailable, noDB.Code);
            Assert.Null(noDB.Users);

            NIAuthSvcClient client = new NIAuthSvcClient(new NIAuthenticator(Host));
            GetUserCompletedEventArgs unknown = Wait<GetUserCompletedEventArgs>(h => client.GetUserCompleted += h, () => client.GetUserAsync("mallory"));
            Assert.Equal(HttpStatusCode.NotFound, unknown.Code);
            Assert.Null(unknown.User);

            SetAuthDBCompletedEventArgs set = Wait<SetAuthDBCompletedEventArgs>(h => client.SetAuthDBCompleted += h,
                () => client.SetAuthDBAsync(new UserCollection(), new GroupCollection(), new PermissionCollection()));
            Assert.Equal(HttpStatusCode.Unauthorized, set.Code);
        }

        [Fact]
        public void GetUserAsGuestAndLoggedIn()
        {
            NIAuthSvcClient guest = new NIAuthSvcClient(new NIAuthenticator(Host));
            GetUserCompletedEventArgs plain = Wait<GetUserCompletedEventArgs>(h => guest.GetUserCompleted += h, () => guest.GetUserAsync("bob"));
            Assert.Equal(HttpStatusCode.OK, plain.Code);
            Assert.Equal("Operator", plain.User.Comments);

            NIAuthSvcClient client = new NIAuthSvcClient(Login("alice", "wonderland"));
            GetUserCompletedEventArgs decrypted = Wait<GetUserCompletedEventArgs>(h => client.GetUserCompleted += h, () => client.GetUserAsync("bob"));
            Assert.Equal(HttpStatusCode.OK, decrypted.Code);
            Assert.Equal("Operator", decrypted.User.Comments);
            Assert.Equal(new[] { "Reboot" }, decrypted.User.Permissions.Permission);
        }

        [Fact]
        public void GetUsers()
        {
            NIAuthSvcClient client = new NIAuthSvcClient(Login("bob", "builder"));
            GetUsersCompletedEventArgs e = Wait<GetUsersCompletedEventArgs>(h => client.GetUsersCompleted += h, () => client.GetUsersAsync());
            Assert.Equal(HttpStatusCode.OK, e.Code);
            Assert.Equal(new[] { "alice", "bob", "carol" }, Names(e.Users));
        }

        [Fact]
        public void GetGroups()
        {
            NIAuthSvcClient client = new NIAuthSvcClient(Login("bob", "builder"));
            GetGroupsCompletedEventArgs e = Wait<GetGroupsCompletedEventArgs>(h => client.GetGroupsCompleted += h, () => client.GetGroupsAsync());
            Assert.Equal(HttpStatusCode.OK, e.Code);
            Assert.Equal(new[] { "alice", "bob" }, e.Groups.Single(g => g.Name == "Operators").Users);
        }

        [Fact]
        public void GetPermissions()
        {
            NIAuthSvcClient client = new NIAuthSvcClient(Login("bob", "builder"));
            GetPermissionsCompletedEventArgs e = Wait<GetPermissionsCompletedEventArgs>(h => client.GetPermissionsCompleted += h, () => client.GetPermissionsAsync());
            Assert.Equal(HttpStatusCode.OK, e.Code);
            Assert.Contains("View", Names(e.Permissions));
        }

        [Fact]
        public void GetAuthDB()
        {
            NIAuthSvcClient client = new NIAuthSvcClient(Login("bob", "builder"));
            GetAuthDBCompletedEventArgs e = Wait<GetAuthDBCompletedEventArgs>(h => client.GetAuthDBCompleted += h, () => client.GetAuthDBAsync());
            Assert.Equal(HttpStatusCode.OK, e.Code);
            Assert.Equal(3, e.Users.Length);
            Assert.Contains("Everyone", Names(e.Groups));
            Assert.Contains("Configure", Names(e.Permissions));
        }

        [Fact]
        public void SetAuthDBThenReadBack()
        {
            NIAuthSvcClient client = new NIAuthSvcClient(Login("alice", "wonderland"));
            GetAuthDBCompletedEventArgs db = Wait<GetAuthDBCompletedEventArgs>(h => client.GetAuthDBCompleted += h, () => client.GetAuthDBAsync());
            Permission[] permissions = db.Permissions.Concat(new[] { new Permission { Name = "Calibrate" } }).ToArray();

            SetAuthDBCompletedEventArgs set = Wait<SetAuthDBCompletedEventArgs>(h => client.SetAuthDBCompleted += h, () => client.SetAuthDBAsync(
                new UserCollection { User = db.Users }, new GroupCollection { Group = db.Groups }, new PermissionCollection { Permission = permissions }));
            Assert.Equal(HttpStatusCode.OK, set.Code);

            GetAuthDBCompletedEventArgs read = Wait<GetAuthDBCompletedEventArgs>(h => client.GetAuthDBCompleted += h, () => client.GetAuthDBAsync());
            Assert.Contains("Calibrate", Names(read.Permissions));
            Assert.Equal(Names(db.Users), Names(read.Users));
        }

        [Fact]
        public void SetUserThenReadBack()
        {
            NIAuthSvcClient client = new NIAuthSvcClient(Login("carol", "lighthouse"));
            User carol = Wait<GetUserCompletedEventArgs>(h => client.GetUserCompleted += h, () => client.GetUserAsync("carol")).User;
            carol.Comments = "Visitor & guest";

            SetUserCompletedEventArgs set = Wait<SetUserCompletedEventArgs>(h => client.SetUserCompleted += h, () => client.SetUserAsync(carol));
            Assert.Equal(HttpStatusCode.OK, set.Code);
            Assert.Equal("carol", set.Username);

            NIAuthSvcClient guest = new NIAuthSvcClient(new NIAuthenticator(Host));
            Assert.Equal("Visitor & guest", Wait<GetUserCompletedEventArgs>(h => guest.GetUserCompleted += h, () => guest.GetUserAsync("carol")).User.Comments);
        }

        [Fact]
        public void GetUserGroupsOfSessionUserAndOfNamedUser()
        {
            NIAuthSvcClient client = new NIAuthSvcClient(Login("bob", "builder"));
            GetUserGroupsCompletedEventArgs own = Wait<GetUserGroupsCompletedEventArgs>(h => client.GetUserGroupsCompleted += h, () => client.GetUserGroupsAsync());
            Assert.Equal(HttpStatusCode.OK, own.Code);
            Assert.Equal("bob", own.Username);
            Assert.Equal(new[] { "Operators", "Everyone" }, Names(own.Groups));

            GetUserGroupsCompletedEventArgs named = Wait<GetUserGroupsCompletedEventArgs>(h => client.GetUserGroupsCompleted += h, () => client.GetUserGroupsAsync("carol"));
            Assert.Equal(new[] { "Everyone" }, Names(named.Groups));
        }
    }
}
