using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix.Model;
using GallaViaServer;

namespace GallaVia.RenviNix.Tests
{
    /// <summary>
    /// Starts the stand-in service in this process on a free loopback port, and points the library
    /// at it through GALLAVIA_HOST, before the library's first call.
    /// </summary>
    internal static class Service
    {
        internal const string Password = "s3cret";

        [ModuleInitializer]
        internal static void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var prefix = "http://127.0.0.1:" + port + "/";
            new ChatServer(prefix).Start();
            Environment.SetEnvironmentVariable("GALLAVIA_HOST", prefix);
        }

        /// <summary>
        /// Registers an account under a name no other test uses; the user comes back signed in.
        /// </summary>
        internal static User NewUser()
        {
            var username = "user" + Guid.NewGuid().ToString("N").Substring(0, 10);
            return AddUser.Create(username, Password, username + "@mail.example", "test-device");
        }

        internal static string RawName(User user)
        {
            return user.UserName.Substring(2);
        }
    }
}
