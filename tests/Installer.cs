using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace MCModHandler_Installer.Tests
{
    /// <summary>
    /// One run of the built installer (run/) the README's way, under Mono on the DISPLAY, against the stand-in server
    /// (python3 -m http.server on 127.0.0.1:8765), in a new working folder; its windows are found and pressed with xdotool.
    /// </summary>
    internal sealed class Installer : IDisposable
    {
        /// <summary>
        /// Four folders above the test assembly's folder; run/ and stubs/ are found under it, so
        /// every path below depends on that layout.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public static readonly string Served = Path.Combine(Root, "stubs/out/www");
        public static readonly string Sample = Path.Combine(Root, "stubs/out/sample");
        public const string InstallFolder = "/VallaRel/MCModHandler";
        public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\MCModHandler";

        /// <summary>
        /// A GUID makes the folder unique to each run, so a Started.txt left by one run cannot
        /// satisfy another.
        /// </summary>
        public readonly string WorkingFolder = Path.Combine(Path.GetTempPath(), "installer-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled by the server's error event on another thread, so every access locks it.
        /// </summary>
        private readonly StringBuilder requests = new StringBuilder();
        private readonly Process server;
        private readonly Process program;

        public Installer(string served, params string[] args) : this(served, Path.Combine(Root, "run"), args)
        {
        }

        /// <summary>Runs the installer that lies in <paramref name="folder"/>.</summary>
        public Installer(string served, string folder, string[] args)
        {
            Directory.CreateDirectory(WorkingFolder);
            // The server starts first, so it is listening before the installer sends its first
            // request.
            server = Start("python3", $"-m http.server 8765 --bind 127.0.0.1 --directory \"{served}\"");
            server.ErrorDataReceived += (sender, e) => { lock (requests) requests.AppendLine(e.Data); };
            // Without this call ErrorDataReceived never fires; it needs the RedirectStandardError
            // that Start sets only for python3.
            server.BeginErrorReadLine();
            // Retries every 100 ms. Once tries reaches 50 the filter is false and the
            // SocketException escapes, so a server not up after about 5 seconds fails the
            // constructor.
            for (int tries = 0; ; tries++)
            {
                try { new TcpClient("127.0.0.1", 8765).Close(); break; }
                catch (SocketException) when (tries < 50) { Thread.Sleep(100); }
            }
            // Arguments are joined with single spaces and not quoted, so each one must be a single
            // word, as update is.
            program = Start("mono", $"\"{folder}/MCModHandler_Installer.exe\" " + string.Join(" ", args));
        }

        /// <summary>Every request line that the server logged so far.</summary>
        public string Requests
        {
            get { lock (requests) return requests.ToString(); }
        }

        /// <summary>Puts the machine back to no install: no install folder, temp folder or registry keys.</summary>
        public static void Reset()
        {
            foreach (string folder in new[] { "/VallaRel", Path.GetTempPath() + "mcmodhandler" })
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
            // Passing false means no exception when the key is absent, so Reset also works on a
            // machine with nothing registered.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            Registry.ClassesRoot.DeleteSubKeyTree(".modp", false);
            Registry.ClassesRoot.DeleteSubKeyTree("MCModHandler.ModProfileFile", false);
        }

        /// <summary>A copy of the served folder, with <paramref name="change"/> made to its mc_mod_handler folder.</summary>
        public static string ServedWith(Action<string> change)
        {
            string copy = Path.Combine(Path.GetTempPath(), "served-" + Guid.NewGuid().ToString("N"));
            // The copy path does not exist yet, so cp -r creates it as a duplicate of Served; the
            // wait lets change see every file.
            Process.Start("cp", $"-r \"{Served}\" \"{copy}\"").WaitForExit();
            change(Path.Combine(copy, "MinecraftQuickLauncher/mc_mod_handler"));
            return copy;
        }

        /// <summary>The newest visible window whose name fits the pattern, waited for.</summary>
        public string Window(string pattern, int seconds = 30)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); ; Thread.Sleep(250))
            {
                string[] found = Windows(pattern);
                if (found.Length > 0) return found.Last();
                // An installer that has exited opens no more windows, so the wait stops early. The
                // message lists every visible window name and the server log, to show where the
                // run stood.
                if (DateTime.Now > end || program.HasExited)
                {
                    throw new TimeoutException($"no window '{pattern}'; visible: {Xdotool("search --onlyvisible --name . getwindowname %@")}\nrequests:\n{Requests}");
                }
            }
        }

        public static string[] Windows(string pattern)
        {
            // xdotool prints one window id per line; dropping empty entries turns no match, or the
            // trailing newline, into no ids.
            return Xdotool($"search --onlyvisible --name \"{pattern}\"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void Click(string pattern, int seconds = 30)
        {
            Xdotool($"mousemove --window {Window(pattern, seconds)} 10 10 click 1");
        }

        public int Exit(int seconds = 30)
        {
            Assert.True(program.WaitForExit(seconds * 1000), "the installer did not end");
            return program.ExitCode;
        }

        /// <summary>Whether the installed MCModHandler.exe stand-in was started: it writes Started.txt into the working folder.</summary>
        public bool ProgramStarted()
        {
            // Polls up to 40 times, 250 ms apart (about 10 seconds), because the file can appear
            // after the installer itself has ended.
            for (int tries = 0; tries < 40 && !File.Exists(Path.Combine(WorkingFolder, "Started.txt")); tries++) Thread.Sleep(250);
            return File.Exists(Path.Combine(WorkingFolder, "Started.txt"));
        }

        public void Dispose()
        {
            // Kills whatever still runs, then waits for it, so neither process is still running in
            // the working folder when it is deleted.
            foreach (Process process in new[] { program, server })
            {
                if (!process.HasExited) process.Kill();
                process.WaitForExit();
            }
            Directory.Delete(WorkingFolder, true);
        }

        private static string Xdotool(string args)
        {
            var xdotool = new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(xdotool))
            {
                // Reads all output before waiting, since xdotool would block on a full pipe and
                // WaitForExit would never return.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private Process Start(string file, string args)
        {
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = WorkingFolder, RedirectStandardError = file == "python3" };
            // Makes Mono map Windows-style paths, such as backslash separators and differing
            // letter case, onto the file system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["ALSA_CONFIG_PATH"] = Path.Combine(Root, "stubs/asound.conf");
            return Process.Start(info);
        }
    }
}
