using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace MobileAppExercise.Tests
{
    /// <summary>
    /// The company server stand-in (stubs/Server), started once for the test run on a free
    /// loopback port, with its uploads in a folder of its own.
    /// </summary>
    static class StandInServer
    {
        /// <summary>
        /// Lazy with a factory runs Start once, even when several threads ask together. If Start
        /// throws, the same exception is thrown again on every later read.
        /// </summary>
        static readonly Lazy<string> url = new Lazy<string>(Start);

        public static string Url => url.Value;

        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                // Walks up from the test binaries until a folder holds the solution file. If no
                // folder above does, dir ends up null and the loop throws.
                while (!File.Exists(Path.Combine(dir.FullName, "MobileAppExercise.sln")))
                {
                    dir = dir.Parent;
                }
                return dir.FullName;
            }
        }

        static string Start()
        {
            // Binding to port 0 makes the system pick a free port. The listener is stopped so the
            // server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The test build's base folder is like bin/Debug/<framework>/. Once the trailing
            // separator is trimmed, its parent's name, Debug here, chooses the matching server
            // build.
            var configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;
            var dll = Path.Combine(RepoRoot, "stubs", "Server", "bin", configuration, "net10.0", "Server.dll");
            // The "N" format gives 32 hex digits with no hyphens, so every run gets a new uploads
            // folder.
            var uploads = Path.Combine(Path.GetTempPath(), "server-uploads-" + Guid.NewGuid().ToString("N"));
            var address = $"http://127.0.0.1:{port}";
            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {address} --uploads \"{uploads}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // The empty handlers keep reading the redirected output, so the child is not held up
            // by full pipes.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill();

            using (var client = new HttpClient())
            {
                // Polls up to 100 times, 100 ms apart, for about ten seconds. Connection errors
                // and error statuses reach this code as an AggregateException through Wait.
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        client.GetStringAsync(address + "/requests").Wait();
                        return address;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            // Reached only when no attempt got an answer, and the message names the server build
            // that was launched.
            throw new InvalidOperationException("The server stand-in did not start: " + dll);
        }
    }
}
