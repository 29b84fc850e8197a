using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NORLEVEL;
using Xunit;

namespace AMC.Tests
{
    /// <summary>
    /// Starts the stand-in AMC service (stubs/AMCService, built with dotnet build) as a child process on
    /// https://localhost:3276 for the test run and stops it at the end; a stand-in already answering on the port
    /// (started by hand) is used as it is. It also prepares the log folder so that Log.Initialize() works on Linux:
    /// Log.Initialize grants Windows ACLs only when the log file does not exist yet, so the file is made first.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public const int Port = 3276;
        private static readonly object logLock = new object();
        private static bool logInitialized;
        private readonly Process service;
        private readonly StringBuilder output = new StringBuilder();

        public StandInFixture()
        {
            PrepareLog();
            // When the port already answers, service stays null, so Dispose leaves that process
            // running.
            if (PortAnswers())
                return;
            string project = Path.Combine(FindRepositoryRoot(), "stubs", "AMCService");
            // -nodeReuse:false keeps the build from leaving MSBuild worker processes running after
            // it exits.
            using (Process build = StartDotNet("build \"" + project + "\" -c Debug --nologo -v q -nodeReuse:false", project))
            {
                // The build gets at most 600000 ms, ten minutes.
                if (!build.WaitForExit(600000) || build.ExitCode != 0)
                    throw new InvalidOperationException("Building the stand-in AMC service failed:" + Environment.NewLine + output);
                // WaitForExit with a timeout does not wait for the redirected output handlers;
                // this call lets them finish collecting the build output.
                build.WaitForExit();
            }
            service = StartDotNet("\"" + Path.Combine(project, "bin", "Debug", "net10.0", "AMCService.dll") + "\" --port " + Port, project);
            // The service has 60 seconds to accept connections; each poll waits up to 1 s, then
            // 200 ms between polls.
            DateTime deadline = DateTime.Now.AddSeconds(60);
            while (!PortAnswers())
            {
                if (service.HasExited || DateTime.Now > deadline)
                    throw new InvalidOperationException("The stand-in AMC service did not start:" + Environment.NewLine + output);
                Thread.Sleep(200);
            }
        }

        /// <summary>What the build and the stand-in printed (one line per request it answered).</summary>
        public string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        public void Dispose()
        {
            if (service == null)
                return;
            if (!service.HasExited)
            {
                // Kill(true) also ends child processes the service started.
                service.Kill(true);
                service.WaitForExit(10000);
            }
            service.Dispose();
        }

        private static void PrepareLog()
        {
            lock (logLock)
            {
                // The flag and lock make Log.Initialize run at most once per test process, however
                // many fixtures are built.
                if (logInitialized)
                    return;
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Global.APPNAME);
                string logFile = Path.Combine(folder, Global.LOGFILENAME);
                Directory.CreateDirectory(folder);
                // A log over LOGFILESIZE is moved to OLDLOGFILENAME, replacing any earlier one, so
                // a new file is started below.
                if (File.Exists(logFile) && new FileInfo(logFile).Length > Global.LOGFILESIZE)
                    File.Move(logFile, Path.Combine(folder, Global.OLDLOGFILENAME), true);
                if (!File.Exists(logFile))
                    File.WriteAllText(logFile, "");
                Log.Initialize();
                logInitialized = true;
            }
        }

        private static bool PortAnswers()
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // A refused connection throws an AggregateException from Wait, caught below; a
                    // timeout after one second returns false.
                    return client.ConnectAsync("127.0.0.1", Port).Wait(1000) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string FindRepositoryRoot()
        {
            // Walks up from the test binaries' folder to the first ancestor holding the service
            // project.
            for (DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory); directory != null; directory = directory.Parent)
            {
                if (File.Exists(Path.Combine(directory.FullName, "stubs", "AMCService", "AMCService.csproj")))
                    return directory.FullName;
            }
            throw new DirectoryNotFoundException("stubs/AMCService was not found above " + AppContext.BaseDirectory);
        }

        /// <summary>Starts dotnet (the one running the tests, where known) without the MSBuild variables of the test run.</summary>
        private Process StartDotNet(string arguments, string directory)
        {
            // DOTNET_HOST_PATH names the dotnet running the tests; without it, dotnet is looked up
            // on the PATH.
            ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", arguments)
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // ToList copies the keys first, since removing from the environment while enumerating
            // it would throw.
            foreach (string name in info.Environment.Keys.Where(key => key.StartsWith("MSBuild", StringComparison.OrdinalIgnoreCase)).ToList())
            {
                info.Environment.Remove(name);
            }
            Process process = new Process { StartInfo = info };
            process.OutputDataReceived += Collect;
            process.ErrorDataReceived += Collect;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Output and error events arrive on other threads, so every access to output takes its
        /// lock.
        /// </summary>
        private void Collect(object sender, DataReceivedEventArgs line)
        {
            lock (output)
            {
                // Data is null when a stream closes; AppendLine then adds only a line break.
                output.AppendLine(line.Data);
            }
        }
    }

    /// <summary>Test classes marked [Collection(StandInCollection.Name)] share one stand-in AMC service.</summary>
    [CollectionDefinition(Name)]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
        public const string Name = "Stand-in AMC service";
    }
}
