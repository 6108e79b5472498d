// Plays the caller of both libraries: dotnet run --project example -- http://localhost:3580/ alice wonderland
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using NationalInstruments.Config.MAX;
using NationalInstruments.SystemApi;
using telravik.auth.client;

public static class Program
{
    private static readonly AutoResetEvent Done = new AutoResetEvent(false);

    // Starts one asynchronous call and waits until its completion handler has printed.
    private static void Step(Action start)
    {
        start();
        Done.WaitOne();
    }

    private static string Names(Principal[] principals)
    {
        return principals == null ? "none" : principals.Length + ": " + string.Join(", ", principals.Select(p => p.Name));
    }

    // Writes the proxy's form fields and the caller's data, then reads the proxy's answer.
    private static string Send(IRequest request, string data)
    {
        try
        {
            using (StreamWriter writer = new StreamWriter(request.EndGetRequestStream(request.BeginGetRequestStream(null, null))))
            {
                writer.Write(request.TransformPostData(data));
            }
            return request.EndGetResponse(request.BeginGetResponse(null, null)).TrimEnd().Replace("\n", " | ");
        }
        catch (WebException e)
        {
            return e.Message;
        }
    }

    public static void Main(string[] args)
    {
        NIAuthenticator auth = new NIAuthenticator(new Uri(args[0]));
        NIAuthSvcClient client = new NIAuthSvcClient(auth);
        User user = null;
        AuthDB db = null;

        auth.LoginCompleted += (s, e) => { Console.WriteLine("Login: " + new MaxLoginLogoutEventArgs(e).Code); Done.Set(); };
        auth.LogoutCompleted += (s, e) => { Console.WriteLine("Logout: " + e.Code + ", LoggedIn " + auth.LoggedIn); Done.Set(); };
        client.GetUserCompleted += (s, e) =>
        {
            user = e.User;
            Console.WriteLine("GetUser: " + e.Code + (user != null ? ", " + user.Name + ", Comments '" + user.Comments + "'" : ""));
            Done.Set();
        };
        client.GetUsersCompleted += (s, e) => { Console.WriteLine("GetUsers: " + e.Code + ", " + Names(e.Users)); Done.Set(); };
        client.GetGroupsCompleted += (s, e) => { Console.WriteLine("GetGroups: " + e.Code + ", " + Names(e.Groups)); Done.Set(); };
        client.GetPermissionsCompleted += (s, e) => { Console.WriteLine("GetPermissions: " + e.Code + ", " + Names(e.Permissions)); Done.Set(); };
        client.GetAuthDBCompleted += (s, e) =>
        {
            if (e.Code == HttpStatusCode.OK)
            {
                db = new AuthDB
                {
                    Users = new UserCollection { User = e.Users },
                    Groups = new GroupCollection { Group = e.Groups },
                    Permissions = new PermissionCollection { Permission = e.Permissions }
                };
            }
            Console.WriteLine("GetAuthDB: " + e.Code + (db != null ? ", " + e.Users.Length + " users, " + e.Groups.Length + " groups, " + e.Permissions.Length + " permissions" : ""));
            Done.Set();
        };
        client.SetUserCompleted += (s, e) => { Console.WriteLine("SetUser: " + e.Code); Done.Set(); };
        client.SetAuthDBCompleted += (s, e) => { Console.WriteLine("SetAuthDB: " + e.Code); Done.Set(); };
        client.GetUserGroupsCompleted += (s, e) => { Console.WriteLine("GetUserGroups: " + e.Code + ", " + e.Username + " in " + Names(e.Groups)); Done.Set(); };

        Step(() => auth.LoginAsync(args[1], args[2]));
        Step(() => client.GetUserAsync(args[1]));
        Step(() => client.GetUsersAsync());
        Step(() => client.GetGroupsAsync());
        Step(() => client.GetPermissionsAsync());
        Step(() => client.GetAuthDBAsync());
        if (user != null)
        {
            user.Comments = "Changed at " + DateTime.Now.ToString("HH:mm:ss");
            Step(() => client.SetUserAsync(user));
            Step(() => client.GetUserAsync(args[1]));
        }
        if (db != null)
        {
            Permission added = new Permission { Name = "Permission " + (db.Permissions.Permission.Length + 1) };
            db.Permissions.Permission = db.Permissions.Permission.Concat(new[] { added }).ToArray();
            Step(() => client.SetAuthDBAsync(db.Users, db.Groups, db.Permissions));
            Step(() => client.GetPermissionsAsync());
        }
        Step(() => client.GetUserGroupsAsync());

        ProxyRequestFactory factory = new ProxyRequestFactory(new mxSysFramework
        {
            Authenticator = auth, TargetMacAddress = "00:80:2F:12:34:56", IsTargetConnected = true, IsWebServerRunning = true
        });
        Console.WriteLine("Open request: " + Send(factory.CreateOpenRequest("rt-target"), "Operation=ListDevices"));
        Console.WriteLine("Authenticated request: " + Send(factory.CreateAuthenticatedRequest("rt-target"), "Operation=ListDevices"));

        Step(() => auth.LogoutAsync());
    }
}
