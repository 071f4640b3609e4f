using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmCaccfBD.Tests
{
    /// <summary>
    /// Runs the stand-in app server (stubs/AppServer) under Mono on a free port of this machine.
    /// </summary>
    public class AppServerFixture : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the port is already chosen when
        /// Start uses it.
        /// </summary>
        public string Port = FreePort();
        private Process server;

        public AppServerFixture()
        {
            server = Start(Port);
        }

        public static string FreePort()
        {
            // Port 0 makes the system pick a free port, which is released again for the server.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        /// <summary>
        /// Returns once the server has printed its listening line.
        /// </summary>
        public static Process Start(string port)
        {
            // The parent of the output folder, for example Debug in bin/Debug/<framework>/; five
            // levels up from there is the repository root.
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/AppServer/bin", configuration, "net48/AppServer.exe"));
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + port);
            // The server runs until its stdin closes, so stdin is held open here.
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            Process process = Process.Start(info);
            // The server prints its first line only after the host opens, so the port accepts
            // connections once this returns.
            process.StandardOutput.ReadLine();
            return process;
        }

        public static void Stop(Process process)
        {
            process.Kill();
            // Waiting for exit means a restart on the same port finds it free.
            process.WaitForExit();
        }

        public void Dispose()
        {
            Stop(server);
        }
    }
}
