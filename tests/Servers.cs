/*
 * Helpers for tests that run external server processes. Root is the nearest folder above the test
 * binaries that holds "stubs", and started processes use it as their working directory. A caller
 * picks ports with FreePort, passes them to a process started with Start, and then blocks in
 * WaitForPort until the process listens. WaitForPort stops the process itself before throwing, so
 * a failed start leaves nothing running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The tests share static state (DBClient.strConnection, the appSettings), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tiger.Common.Tests
{
    /// <summary>Starts and stops the servers that the tests run against, on free local ports.</summary>
    public static class Servers
    {
        /// <summary>
        /// Computed once, when the class is first used.
        /// </summary>
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // If no parent folder has "stubs", dir becomes null at the top of the tree and the
            // next check throws.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static int FreePort()
        {
            // Port 0 makes the system choose an unused loopback port. The listener is stopped so
            // the server can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static Process Start(string file, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.WorkingDirectory = Root;
            Process p = Process.Start(psi);
            // Output and error are read asynchronously and dropped, so the child never blocks on a
            // full pipe.
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>Waits until something listens on the port, or the process ends.</summary>
        public static void WaitForPort(Process p, int port, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Tries a connection every 200 ms. It stops early if the process exits, for example
            // when the script fails.
            while (DateTime.Now < end && !p.HasExited)
            {
                try
                {
                    using (TcpClient c = new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            Stop(p);
            throw new TimeoutException("nothing listens on port " + port);
        }

        public static void Stop(Process p)
        {
            if (p != null && !p.HasExited)
            {
                // Sends kill's default signal, then waits up to 10 seconds for the process to end.
                Process.Start("kill", p.Id.ToString()).WaitForExit();
                p.WaitForExit(10000);
            }
        }
    }
}
