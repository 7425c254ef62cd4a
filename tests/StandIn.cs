using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AppServerBridge.Tests
{
    /// <summary>The server stand-in started as the README does: mono AppServer.exe PORT.</summary>
    public sealed class StandIn : IDisposable
    {
        public readonly int Port;
        private readonly List<string> output = new List<string>();
        private Process process;

        public StandIn()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start();
        }

        public string Address => "net.tcp://localhost:" + Port + "/AppServer";

        private static readonly string Exe = FindExe();

        private static string FindExe()
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "AppServerBridge.slnx"))) root = root.Parent;
            return Path.Combine(root.FullName, "stubs/AppServer/bin/Debug/net48/AppServer.exe");
        }

        private void Start()
        {
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", Exe + " " + Port)
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                },
            };
            // Lines arrive on another thread, hence the lock; a null Data only marks the end of
            // the stream.
            process.OutputDataReceived += (sender, e) => { lock (output) if (e.Data != null) output.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            WaitFor("listening");
        }

        /// <summary>Waits until the stand-in has printed a line holding the text.</summary>
        public void WaitFor(string text)
        {
            // 300 tries of 50 ms give about 15 seconds before the TimeoutException.
            for (var tries = 0; tries < 300; tries++)
            {
                lock (output) if (output.Any(line => line.Contains(text))) return;
                Thread.Sleep(50);
            }
            throw new TimeoutException("The stand-in printed no line with: " + text);
        }

        /// <summary>Kills the stand-in and starts it again on the same port: every open connection is lost.</summary>
        public void Restart()
        {
            Dispose();
            // Clearing is needed so that Start's wait for "listening" cannot match the killed
            // process's line.
            lock (output) output.Clear();
            Start();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
