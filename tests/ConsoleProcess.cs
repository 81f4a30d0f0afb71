using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.StandIn;

namespace SysaFen.Tests
{
    /// <summary>
    /// A console program of this repository (bin/{configuration}/net48/{name}.exe beside its project) run under mono for
    /// one test: lines typed on its console go through Type, the lines it prints are kept; disposing types quit.
    /// </summary>
    internal class ConsoleProcess : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public ConsoleProcess(string projectFolder, string name, string arguments = "", string workingDirectory = null)
        {
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            string exe = Path.Combine(projectFolder, "bin", configuration, "net48", name + ".exe");
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    WorkingDirectory = workingDirectory ?? Environment.CurrentDirectory,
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
        }

        /// <summary>The repository folder at the given path (from the test's bin folder).</summary>
        public static string RepoFolder(params string[] path)
        {
            return Path.GetFullPath(Path.Combine(new[] { AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".." }.Concat(path).ToArray()));
        }

        /// <summary>A line typed on the program's console.</summary>
        public void Type(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public bool Has(string part)
        {
            return Line(part) != null;
        }

        /// <summary>The last printed line that contains part, or null.</summary>
        public string Line(string part)
        {
            lock (lines)
            {
                return lines.LastOrDefault(l => l.Contains(part));
            }
        }

        /// <summary>Steps frames until the program printed a line with part (realSeconds of real time at most).</summary>
        public bool WaitFor(string part, double realSeconds = 10)
        {
            return Until(() => Has(part), realSeconds);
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
