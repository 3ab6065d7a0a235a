/*
 * Each test starts from a machine with no install and runs the installer in one scenario through
 * Installer. It presses the dialogs by window name, then checks the exit code, the server's
 * request log, the install folder, the registry and Started.txt. Parallel runs are turned off for
 * the whole assembly because every run shares /VallaRel, the temp folder, the registry keys, port
 * 8765 and the display.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MCModHandler_Installer.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the machine is reset before every test.
        /// </summary>
        public InstallerTests()
        {
            Installer.Reset();
        }

        [Fact]
        public void CancelEndsWithoutInstalling()
        {
            using (var run = new Installer(Installer.Served))
            {
                // Cancelling must end with code 0 before anything is fetched or written.
                run.Click(@"^No \(Cancel\)$");
                Assert.Equal(0, run.Exit());
                Assert.False(Directory.Exists("/VallaRel"));
                Assert.DoesNotContain("Latest.json", run.Requests);
            }
        }

        [Fact]
        public void ShutUpLoserEndsInTheJokeBehindTheScreenOfDeath()
        {
            using (var run = new Installer(Installer.Served))
            {
                run.Click("^Shut Up Loser$");
                // Allows up to 90 seconds for the LOL box. While it shows, exactly one screen of
                // death and 118 bolt windows must still be open, since a bolt stays where it
                // lands.
                run.Window("^LOL$", 90);
                Assert.Single(Installer.Windows("^Screen Of Death$"));
                Assert.Equal(118, Installer.Windows("^Magic Bolt$").Length);
                run.Click("^OK$");
                Assert.Equal(0, run.Exit());
            }
        }

        [Fact]
        public void InstallPutsTheProgramInPlaceRegistersItAndStartsIt()
        {
            using (var run = new Installer(Installer.Served))
            {
                // Yes (Install) starts the install; the later Yes prompt is given up to 60 seconds
                // to appear.
                run.Click(@"^Yes \(Install\)$");
                run.Click("^Yes$", 60);
                Assert.Equal(0, run.Exit());
                Assert.True(run.ProgramStarted());
            }
            // Checked after the run is disposed: the install folder must match Sample file for
            // file and byte for byte, and the temp folder must be gone.
            AssertSameFolder(Installer.Sample, Installer.InstallFolder);
            Assert.False(Directory.Exists(Path.GetTempPath() + "mcmodhandler"));
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(Installer.UninstallKey))
            {
                Assert.Equal("MC Mod Handler", uninstall.GetValue("DisplayName"));
            }
            // The .modp extension maps to this ProgId, whose open command quotes both the program
            // path and the opened file.
            Assert.Equal("MCModHandler.ModProfileFile", Registry.ClassesRoot.OpenSubKey(".modp").GetValue(""));
            Assert.Equal("\"\\VallaRel/MCModHandler/MCModHandler.exe\" \"%1\"", Registry.ClassesRoot.OpenSubKey(@"MCModHandler.ModProfileFile\shell\open\command").GetValue(""));
        }

        [Fact]
        public void LockedServerWarnsAndEndsBeforeAskingForLatestJson()
        {
            // A Locked.txt holding True makes the installer show an error and stop after fetching
            // that file, before Latest.json.
            string served = Installer.ServedWith(folder => File.WriteAllText(Path.Combine(folder, "Locked.txt"), "True\n"));
            using (var run = new Installer(served))
            {
                run.Window("^Error$");
                run.Click("^OK$");
                Assert.Equal(0, run.Exit());
                Assert.Contains("Locked.txt", run.Requests);
                Assert.DoesNotContain("Latest.json", run.Requests);
            }
        }

        /// <summary>
        /// Each row names a piece, whether it is deleted or cut to ten zero bytes, and what the
        /// last request must contain. In the chunk row every piece up to Log.json is still fetched.
        /// The joined file's size then differs from the one Log.json gives, so recompiling exits
        /// non-zero.
        /// </summary>
        [Theory]
        [InlineData("Latest.json", true, "Latest.json")]
        [InlineData("FileSplitTools.exe", true, "FileSplitTools.exe")]
        [InlineData("Decompiled/AutoDecomp-TooBig/1/chunk-2.bytechunk", false, "Log.json")]
        public void BrokenServerEndsInItsOwnErrorBox(string piece, bool removed, string lastRequest)
        {
            // A removed piece is not served; a kept one is cut short, so FileSplitTools cannot recompile it.
            string served = Installer.ServedWith(folder =>
            {
                if (removed) File.Delete(Path.Combine(folder, piece));
                else File.WriteAllBytes(Path.Combine(folder, piece), new byte[10]);
            });
            using (var run = new Installer(served))
            {
                run.Click(@"^Yes \(Install\)$");
                run.Window("^Error$");
                // No Yes prompt may be open, which shows the failure ended the run before that
                // prompt.
                Assert.Empty(Installer.Windows("^Yes$"));
                run.Click("^OK$");
                Assert.Equal(0, run.Exit());
                // The last logged line shows where fetching stopped; for a removed piece, that is
                // the failed request for it.
                Assert.Contains(lastRequest, run.Requests.Trim().Split('\n').Last());
                // The installer has ended without starting anything, so there is nothing to wait for.
                Assert.False(File.Exists(Path.Combine(run.WorkingFolder, "Started.txt")));
            }
        }

        [Fact]
        public void UpdateReplacesTheInstallAndRestartsIt()
        {
            // Creating OldFolder creates the install folder too. The old files must be gone
            // afterwards, because AssertSameFolder compares the full file lists.
            Directory.CreateDirectory(Installer.InstallFolder + "/OldFolder");
            File.WriteAllText(Installer.InstallFolder + "/Old.txt", "old");
            File.WriteAllText(Installer.InstallFolder + "/OldFolder/Old.txt", "old");
            // The installed program starts the installer that lies in the install folder, which keeps itself.
            foreach (string file in Directory.GetFiles(Installer.Root + "/run"))
            {
                File.Copy(file, Installer.InstallFolder + "/" + Path.GetFileName(file));
            }
            // Started with update from the install folder, the installer asks nothing and must end
            // with code 0 after starting the program.
            using (var run = new Installer(Installer.Served, Installer.InstallFolder, new[] { "update" }))
            {
                Assert.Equal(0, run.Exit());
                Assert.True(run.ProgramStarted());
            }
            Assert.True(File.Exists(Installer.InstallFolder + "/MCModHandler_Installer.exe"));
            // The installer keeps itself after updating; it is deleted first because apart from it
            // the folder must equal Sample.
            File.Delete(Installer.InstallFolder + "/MCModHandler_Installer.exe");
            AssertSameFolder(Installer.Sample, Installer.InstallFolder);
        }

        [Fact]
        public void UpdateRefusesWhenNeverInstalled()
        {
            using (var run = new Installer(Installer.Served, "update"))
            {
                run.Window("^Error$");
                run.Click("^OK$");
                Assert.Equal(0, run.Exit());
                // With nothing installed, the update stops at its error before requesting any
                // piece and creates no install folder.
                Assert.DoesNotContain("Decompiled", run.Requests);
                Assert.False(Directory.Exists(Installer.InstallFolder));
            }
        }

        private static void AssertSameFolder(string expected, string actual)
        {
            // Lists paths relative to the folder, sorted, so two trees compare regardless of their
            // roots or listing order; for example, /VallaRel/MCModHandler/a/b.txt becomes
            // /a/b.txt.
            string[] Files(string folder) => Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(file => file.Substring(folder.Length)).OrderBy(file => file).ToArray();
            Assert.Equal(Files(expected), Files(actual));
            foreach (string file in Files(expected))
            {
                // The message names the first file whose bytes differ.
                Assert.True(File.ReadAllBytes(expected + file).SequenceEqual(File.ReadAllBytes(actual + file)), file + " differs");
            }
        }
    }
}
