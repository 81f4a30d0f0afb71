using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SysaFen.Tests
{
    /// <summary>
    /// The stand-in platforms and services (stubs/StreamServices) as a process for one test: started on a free port
    /// with its fixture, every production URL routed to it (the routes it prints), and the sample config of one
    /// platform ("twitch" or "mixer") copied into the sandbox. Lines typed on its console go through Type; the lines
    /// it prints are kept.
    /// </summary>
    internal sealed class StandInServices : ConsoleProcess
    {
        private static readonly string Folder = RepoFolder("stubs", "StreamServices");

        public string Url { get; }

        public StandInServices(CoreSandbox sandbox, string platform) : this(sandbox, platform, FreePort())
        {
        }

        private StandInServices(CoreSandbox sandbox, string platform, int port) : base(Folder, "StreamServices", "--port " + port)
        {
            Url = "http://127.0.0.1:" + port;
            Assert.True(Until(() => Has("STANDIN_ROUTES=")), "stand-in services did not start");
            Environment.SetEnvironmentVariable("STANDIN_ROUTES", Line("STANDIN_ROUTES=").Split(new[] { "STANDIN_ROUTES=" }, 2, StringSplitOptions.None)[1]);
            foreach (var file in Directory.GetFiles(Path.Combine(Folder, platform, "config")))
            {
                File.Copy(file, Path.Combine(sandbox.Dir, "config", Path.GetFileName(file)), true);
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
