using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine.StandIn;
using Xunit;

namespace SysaFen.Tests
{
    /// <summary>
    /// The stand-in platforms and services (stubs/StreamServices) as a process for one test: started on a free port
    /// with its fixture, every production URL routed to it (the routes it prints), and the sample config of one
    /// platform ("twitch" or "mixer") copied into the sandbox. Lines typed on its console go through Type; the lines
    /// it prints are kept.
    /// </summary>
    internal sealed class StandInServices : IDisposable
    {
        private static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "StreamServices"));

        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public string Url { get; }

        public StandInServices(CoreSandbox sandbox, string platform)
        {
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            string exe = Path.Combine(Folder, "bin", configuration, "net48", "StreamServices.exe");
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;

            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" --port {port}")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                },
            };
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    lock (lines)
                    {
                        lines.Add(e.Data);
                    }
                }
            };
            process.Start();
            process.BeginOutputReadLine();
            Assert.True(Until(() => Has("STANDIN_ROUTES=")), "stand-in services did not start");
            Environment.SetEnvironmentVariable("STANDIN_ROUTES", Line("STANDIN_ROUTES=").Split(new[] { "STANDIN_ROUTES=" }, 2, StringSplitOptions.None)[1]);
            foreach (var file in Directory.GetFiles(Path.Combine(Folder, platform, "config")))
            {
                File.Copy(file, Path.Combine(sandbox.Dir, "config", Path.GetFileName(file)), true);
            }
        }

        /// <summary>A line typed on the stand-in's console (see its help: chat, sub, follow, control, ...).</summary>
        public void Type(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public bool Has(string part)
        {
            return Line(part) != null;
        }

        /// <summary>The first printed line that contains part, or null.</summary>
        public string Line(string part)
        {
            lock (lines)
            {
                return lines.FirstOrDefault(l => l.Contains(part));
            }
        }

        /// <summary>Steps frames until the stand-in printed a line with part (10 s of real time at most).</summary>
        public bool WaitFor(string part)
        {
            return Until(() => Has(part));
        }

        /// <summary>
        /// Steps frames (0.02 s each) until the condition holds, for at most the given real seconds: sockets and
        /// the other process answer in real time.
        /// </summary>
        public static bool Until(Func<bool> condition, double realSeconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > realSeconds)
                {
                    return false;
                }
                Thread.Sleep(2);
                Engine.Step(0.02f);
            }
            return true;
        }

        public void Dispose()
        {
            try
            {
                Type("quit");
                if (!process.WaitForExit(3000))
                {
                    process.Kill();
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is IOException)
            {
            }
            process.Dispose();
        }
    }
}
