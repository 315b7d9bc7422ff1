using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;

namespace SettingCommand.Tests
{
    /// <summary>
    /// Runs the built settingcmd.exe under Mono, as the README starts it, with a HOME of its own
    /// so that the EULA marker and the per-user folders start empty; and, for the device jobs, the
    /// stand-in printer (stubs/printer) on 127.0.0.1.
    /// </summary>
    public sealed class CommandRunner : IDisposable
    {
        public static readonly string RepoRoot = FindRepoRoot();
        public readonly string Home = Path.Combine(Path.GetTempPath(), "settingcmd-tests-" + Guid.NewGuid().ToString("N"));
        Process _printer;
        Process _activationServer;
        string _exe = ExePath;

        public CommandRunner()
        {
            Directory.CreateDirectory(Home);
        }

        static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Directory.Build.props")))
            {
                dir = dir.Parent;
            }
            return dir?.FullName ?? throw new InvalidOperationException("repository root not found");
        }

        public static string ExePath
        {
            get
            {
                // Same configuration as this test assembly (bin/<Configuration>/net48).
                string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
                return Path.Combine(RepoRoot, "007_SettingCommand", "bin", configuration, "net48", "settingcmd.exe");
            }
        }

        public (int ExitCode, string Output) Run(params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + _exe + "\" " + string.Join(" ", args.Select(Quote)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = Home,
            };
            info.EnvironmentVariables["HOME"] = Home;
            info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Home, ".local", "share");
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                process.StandardInput.Close();
                var stderr = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output + stderr.Result);
            }
        }

        static string Quote(string arg) => arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '"' }) < 0 ? arg : "\"" + arg.Replace("\"", "\\\"") + "\"";

        public void AgreeEula() => Run("eula", "--agree");

        /// <summary>
        /// Starts the stand-in printer on 127.0.0.1 (SNMP on UDP 161, its web API on 80/443) and
        /// waits until it answers.
        /// </summary>
        public void StartPrinter()
        {
            string script = Path.Combine(RepoRoot, "stubs", "printer", "printer.py");
            _printer = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" --host 127.0.0.1")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Port 9100 is bound last, after the HTTPS certificate is made.
            WaitForPort(9100);
        }

        /// <summary>
        /// Starts the stand-in Light Solution activation server (stubs/lightsolution) on
        /// 127.0.0.1:18474, and runs the program from then on from a folder of links to its output
        /// with a copy of the exe whose app.config names that server (RootPath).
        /// </summary>
        public void StartActivationServer()
        {
            string script = Path.Combine(RepoRoot, "stubs", "lightsolution", "server.py");
            _activationServer = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" --port 18474") { UseShellExecute = false });
            string bin = Path.Combine(Home, "bin");
            Directory.CreateDirectory(bin);
            Process.Start("cp", "-rs \"" + Path.GetDirectoryName(ExePath) + "/.\" \"" + bin + "\"").WaitForExit();
            _exe = Path.Combine(bin, Path.GetFileName(ExePath));
            var config = XDocument.Load(ExePath + ".config");
            config.Root.Element("appSettings").Add(new XElement("add", new XAttribute("key", "RootPath"), new XAttribute("value", "http://127.0.0.1:18474/activationtool/")));
            File.Delete(_exe);
            File.Delete(_exe + ".config");
            File.Copy(ExePath, _exe);
            config.Save(_exe + ".config");
            WaitForPort(18474);
        }

        static void WaitForPort(int port)
        {
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) { return; }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public string Write(string name, string content)
        {
            string path = Path.Combine(Home, name);
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            if (_printer != null && !_printer.HasExited)
            {
                _printer.Kill();
                _printer.WaitForExit();
            }
            if (_activationServer != null && !_activationServer.HasExited)
            {
                _activationServer.Kill();
                _activationServer.WaitForExit();
            }
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
