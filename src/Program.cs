/*
 * Installs or updates a Windows desktop program from a download server named in the app config.
 * Main first checks a remote lock flag and shows a wizard only when there are no command-line
 * arguments. It then opens a progress window on its own thread and does the rest inside Task.Run,
 * reporting progress through UpdateProgressAsync. A JSON manifest gives the list of file pieces
 * held in ContentDownloadLinks; a helper executable is fetched if it is missing, every piece is
 * downloaded, and the helper rebuilds the program files. With arguments the rebuilt files replace
 * the existing install through CopyDirectory; without them, a fresh install also writes an
 * uninstall entry, a file type and a desktop shortcut. CheckIfFileIsBeingUsed and its two helpers
 * report whether files are held open, by trying to open them exclusively.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;



namespace MCModHandler_Installer
{
    /// <summary>
    /// Static entry class. The install and update work lives in one long lambda inside Main, and
    /// every failure there ends the process with Environment.Exit(0), whether or not the work
    /// succeeded.
    /// </summary>
    internal static class Program
    {
        public static List<string> ContentDownloadLinks = new List<string>();
        /// <summary>
        /// Base URL of the download server, read once from the appSettings key DownloadServer.
        /// Every remote path below is built by appending "/..." to it.
        /// </summary>
        private static readonly string DownloadServer = ConfigurationManager.AppSettings["DownloadServer"];


        /// <summary>
        /// P/Invoke to the Windows shell's change notification. Install mode calls it after writing
        /// the file-type keys so that Explorer picks up the new association and icon without a
        /// restart.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);


        /// <summary>
        /// Windows shell constants passed to SHChangeNotify. The event id says file associations
        /// changed, and the flag says the two item pointers are ID lists, which may be zero for
        /// this event.
        /// </summary>
        public static class ShellNotifyConstants
        {
            public const int SHCNE_ASSOCCHANGED = 0x08000000;
            public const int SHCNF_IDLIST = 0x0000;
        }
        /// <summary>
        /// Any command-line argument switches the run to update mode; the content of the arguments
        /// is never read. The order is fixed: lock check, then the optional wizard, then the
        /// progress window, then the download and rebuild work.
        /// </summary>
        static async Task Main(string[] StartupArgs)
        {
            // Check is locked state
            try
            {
                // The lock check is best-effort. Any failure, such as no network or a missing
                // file, is swallowed by the empty catch, and the installer carries on as if
                // unlocked.
                using (WebClient client = new WebClient())
                {
                    // The server file is expected to hold just a flag word; Trim removes
                    // surrounding whitespace and newlines before the comparison.
                    string RetrievedString = client.DownloadString(DownloadServer + "/Locked.txt");
                    byte[] IsLockedState = System.Text.Encoding.UTF8.GetBytes("True");
                    byte[] LockStatus = System.Text.Encoding.UTF8.GetBytes(RetrievedString.Trim());
                    // Byte-for-byte comparison of the UTF-8 encodings, so it is exact and
                    // case-sensitive: "True" locks, "true" or "TRUE" does not.
                    if (LockStatus.SequenceEqual(IsLockedState))
                    {
                        MessageBox.Show("The installer cant run because the program is currently undergoing changes from the developer. Try again later.\n\nIf you think this is a mistake please contact @vallarel on discord.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // Exits before any window or download exists, so there is nothing to clean
                        // up.
                        Environment.Exit(0);
                    }
                }
            } catch {}


            // Check if installer wizard needs to be run or not (For updating - fast)
            if (StartupArgs.Length == 0)
            {
                // The wizard runs only on a plain install launch. Only a Yes result lets
                // installation continue; any other result, including closing the dialog, ends the
                // process.
                InstallWizard installWizard = new InstallWizard();
                DialogResult Result = installWizard.ShowDialog();
                if (Result != DialogResult.Yes)
                {
                    Environment.Exit(0);
                }
            }



            // The window is created here but shown on the thread below. All later updates reach it
            // through BeginInvoke or Invoke because it belongs to that thread.
            ProgressWindow progressWindow = new ProgressWindow();
            progressWindow.StartPosition = FormStartPosition.CenterScreen;

            // ShowDialog runs its own message loop on this dedicated thread. That keeps the
            // progress window responsive while the work below blocks on downloads and on
            // WaitForExit.
            Thread backgroundthread = new Thread(new ThreadStart(() =>
            {
                // Returns only when the window is closed, either by the success paths through
                // BeginInvoke or by the error handlers through Invoke.
                progressWindow.ShowDialog();
            }));

            // Nothing waits for the window to be ready. Early progress updates may arrive before
            // its handle exists, and UpdateProgressAsync swallows the exception this raises.
            backgroundthread.Start();







            // All downloads, process runs and file operations happen on a thread-pool thread. Each
            // branch below ends the process itself, so Main does not return normally after a
            // complete install or update.
            await Task.Run(async () =>
            {

                // Install root under Program Files. The paths mix "\\" and "/" separators, which
                // Windows accepts alike.
                string VallaRelApplicationsPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\VallaRel";
                string MCModHandlerPath = VallaRelApplicationsPath + "/MCModHandler";
                // The helper is looked for in the current working directory, which may differ from
                // the folder the installer runs from.
                string FileSplitToolsPath = Environment.CurrentDirectory + "/FileSplitTools.exe";

                // Filled by the non-generic JsonConvert.DeserializeObject, which gives a JObject
                // for a JSON object. The dynamic indexing below depends on that.
                dynamic LatestVersionInfo = null;




                // Get JSON
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        // Only drives the progress bar while the manifest downloads; the handler
                        // changes no other state.
                        client.DownloadProgressChanged += async (sender_, e_) =>
                        {
                            await UpdateProgressAsync(progressWindow, e_.ProgressPercentage, "Getting latest version info");
                        };

                        var LatestVersionInfoJsonRetrieved = await client.DownloadStringTaskAsync(DownloadServer + "/Latest.json");
                        // If the server returns something that is not JSON, this throws and the
                        // catch below reports a version-info error.
                        LatestVersionInfo = JsonConvert.DeserializeObject(LatestVersionInfoJsonRetrieved);
                    }
                } catch
                {
                    // Closes the progress window incase it was opened
                    if (Application.OpenForms.OfType<ProgressWindow>().Any())
                    {
                        // The form is found through Application.OpenForms, and Close is marshalled
                        // with Invoke to the thread that owns it. Closing first keeps the error
                        // box from sitting behind the progress dialog.
                        Application.OpenForms.OfType<ProgressWindow>().First().Invoke(new MethodInvoker(() =>
                        {
                            Application.OpenForms.OfType<ProgressWindow>().First().Close();
                        }));
                    }



                    MessageBox.Show("An error occured whilst trying to get latest version info.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Ends the whole process, including the thread that shows the window.
                    Environment.Exit(0);
                }


                // Number of plain zip pieces, named decomp-1.zip up to decomp-N.zip.
                int NormalDecompCount = Convert.ToInt32(LatestVersionInfo["NormalDecomps"]);
                // Number of oversized entries. Each one has a JSON descriptor plus a numbered set
                // of chunk files.
                int TooBigDecompCount = Convert.ToInt32(LatestVersionInfo["TooBigDecomps"]);
                // Maps each oversized entry's number to its chunk count; the JSON property names
                // such as "1" become int keys. An entry number missing here makes the lookup below
                // throw KeyNotFoundException.
                Dictionary<int, int> TooBigNumberBytechunkCounts = ((JObject)LatestVersionInfo["ByteChunkCounts"]).ToObject<Dictionary<int, int>>();







                // Get DecompImage Decomp File Data into ContentDownloadLinks
                for (int i = 1; i <= NormalDecompCount; i++)
                {
                    // Example of the resulting order: with NormalDecomps 2, TooBigDecomps 1 and
                    // ByteChunkCounts {"1":3}, the list is decomp-1.zip, decomp-2.zip,
                    // AutoDecomp-TooBig/1.json, AutoDecomp-TooBig/1/chunk-1.bytechunk to
                    // chunk-3.bytechunk, and then Log.json, seven entries in all.
                    ContentDownloadLinks.Add($"decomp-{i}.zip");
                }
                // A count of zero adds nothing and never reads the dictionary.
                for (int i = 1; i <= TooBigDecompCount; i++)
                {
                    ContentDownloadLinks.Add($"AutoDecomp-TooBig/{i}.json");
                    // The chunk count is read once in the initializer, so every oversized entry
                    // needs a key in the dictionary.
                    for (int BytechunkCount = TooBigNumberBytechunkCounts[i], i2 = 1; i2 <= BytechunkCount; i2++)
                    {
                        ContentDownloadLinks.Add($"AutoDecomp-TooBig/{i}/chunk-{i2}.bytechunk");
                    }
                }

                // Log file (Cached decomp)
                ContentDownloadLinks.Add($"Log.json");

                // Diagnostic output only. The last figure is the number of dictionary entries, not
                // the total number of chunks.
                Console.WriteLine("normal: " + NormalDecompCount + "    big: " + TooBigDecompCount + "   bytechunkcount: " + TooBigNumberBytechunkCounts.Count);


                // Download FileSplitTools if needed
                if (!File.Exists(FileSplitToolsPath))
                {
                    // An existing helper file is reused as it is and is never downloaded again.
                    try
                    {
                        // Speed-meter state shared by the progress handler closures below: when
                        // the last sample was taken, bytes received at that time, and the last
                        // computed speed.
                        DateTime downloadspeedelapsedtime = DateTime.Now;
                        long downloadspeedlastbytesrecieved = 0;
                        long downloadspeed = 0;
                        using (WebClient client = new WebClient())
                        {
                            client.DownloadProgressChanged += async (sender_, e_) =>
                            {
                                // Update download speed
                                if ((DateTime.Now - downloadspeedelapsedtime).TotalSeconds >= 1)
                                {
                                    // Recomputed at most once per second. Example: 1,536,000 bytes
                                    // received, 512,000 at the last sample, gives 1,024,000 / 1024
                                    // = 1000 kb/s. Math.Abs keeps the figure non-negative if the
                                    // counter is below the stored value.
                                    downloadspeed = Math.Abs(e_.BytesReceived - downloadspeedlastbytesrecieved) / 1024;
                                    downloadspeedlastbytesrecieved = e_.BytesReceived;
                                    downloadspeedelapsedtime = DateTime.Now;
                                }


                                // The sizes shown are whole kilobytes, rounded down by integer
                                // division.
                                await UpdateProgressAsync(progressWindow, e_.ProgressPercentage, $"Getting dependancy files\n({e_.BytesReceived / 1024} kb / {e_.TotalBytesToReceive / 1024} kb)" + " (" + downloadspeed + " kb/s)");
                            };
                            // Writes straight to the final path. A download that fails goes to the
                            // catch, which ends the process.
                            await client.DownloadFileTaskAsync(DownloadServer + "/FileSplitTools.exe", FileSplitToolsPath);
                        }
                    } catch
                    {
                        // Closes the progress window incase it was opened
                        if (Application.OpenForms.OfType<ProgressWindow>().Any())
                        {
                            Application.OpenForms.OfType<ProgressWindow>().First().Invoke(new MethodInvoker(() =>
                            {
                                Application.OpenForms.OfType<ProgressWindow>().First().Close();
                            }));
                        }



                        // Exits before any install or update step has touched the disk, apart from
                        // the helper download itself.
                        MessageBox.Show($"An error occured whilst trying to download dependancies. Please try again later.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Environment.Exit(0);
                    }
                }






                // UPDATER - Use startup args
                if (StartupArgs.Length != 0)
                {
                    // Do the update process

                    try
                    {
                        // Check if MCModHandler + VallaRel directory exists
                        if (!Directory.Exists(MCModHandlerPath) || !Directory.Exists(VallaRelApplicationsPath))
                        {
                            // Runs inside the try, but Environment.Exit ends the process, so the
                            // update goes no further.
                            MessageBox.Show("The installer cannot begin process 'Update' because the program was never installed in the first place!\nDownload the installer and install the program instead.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Environment.Exit(0);
                        }



                        // Create update folder
                        string UpdateFolderPath = MCModHandlerPath + "/Update";
                        // Any leftover staging folder from an earlier run is removed, so every
                        // update starts from empty folders.
                        if (Directory.Exists(UpdateFolderPath))
                        {
                            // Removes the whole folder tree, not just its top level.
                            Directory.Delete(UpdateFolderPath, true);
                        }
                        // Staging lives inside the install folder. The cleanup below skips the
                        // folder named "Update" for this reason.
                        Directory.CreateDirectory(UpdateFolderPath);



                        // NewProgramFiles
                        string NewProgramFilesPath = UpdateFolderPath + "/NewProgram";
                        // Output folder for the helper. It becomes the source of the copy into the
                        // install folder.
                        Directory.CreateDirectory(NewProgramFilesPath);



                        // Recompile Storage
                        string RecompileStoragePath = UpdateFolderPath + "/Recompile";
                        // Download target. Each ContentDownloadLinks entry is saved under it with
                        // the same relative path.
                        Directory.CreateDirectory(RecompileStoragePath);



                        // Recompile Storage TooBig
                        string RecompileTooBigStoragePath = RecompileStoragePath + "/AutoDecomp-TooBig";
                        // WebClient does not create missing folders for a download, so the folder
                        // of every oversized entry, AutoDecomp-TooBig/1 to N, must exist before
                        // its chunks are saved.
                        Directory.CreateDirectory(RecompileTooBigStoragePath);
                        for (int i = 1; i <= TooBigDecompCount; i++)
                        {
                            // Numbers match those used by the chunk paths in ContentDownloadLinks.
                            Directory.CreateDirectory(RecompileTooBigStoragePath + $"/{i}");
                        }



                        // 1-based index of the file being downloaded, used only for the "(x / y)"
                        // progress text.
                        int currentfileindex = 0;
                        // Read after the list is complete, so it includes Log.json.
                        int totalfilecount = ContentDownloadLinks.Count;



                        // Download Files
                        DateTime downloadspeedelapsedtime = DateTime.Now;
                        // Declared outside the loop, so every per-file WebClient closure reads and
                        // writes the same three variables.
                        long downloadspeedlastbytesrecieved = 0;
                        long downloadspeed = 0;
                        // Files are downloaded one at a time, each awaited before the next starts.
                        foreach (string downloadcontentname in ContentDownloadLinks)
                        {
                            // Incremented before the download, so the first file shows as 1.
                            currentfileindex++;
                            using (WebClient client = new WebClient())
                            {
                                // Resets the speed meter so the next file's BytesReceived, which
                                // starts near zero again, is measured from zero rather than from
                                // the previous file's final count.
                                client.DownloadFileCompleted += (sender_, e_) =>
                                {
                                    // reset progress_speed elapsed time
                                    downloadspeedelapsedtime = DateTime.Now;
                                    downloadspeedlastbytesrecieved = 0;
                                };
                                // Same once-per-second speed sampling as the helper download, now
                                // with the file index added to the text.
                                client.DownloadProgressChanged += async (sender_, e_) =>
                                {
                                    // Update download speed
                                    if ((DateTime.Now - downloadspeedelapsedtime).TotalSeconds >= 1)
                                    {
                                        // Worked example: a new file at 300,000 bytes a second
                                        // after the reset gives 300,000 / 1024 = 292 kb/s.
                                        downloadspeed = Math.Abs(e_.BytesReceived - downloadspeedlastbytesrecieved) / 1024;
                                        downloadspeedlastbytesrecieved = e_.BytesReceived;
                                        downloadspeedelapsedtime = DateTime.Now;
                                    }

                                    // currentfileindex is captured by reference, so the text
                                    // always shows the index of the file that is downloading now.
                                    await UpdateProgressAsync(progressWindow, e_.ProgressPercentage, $"Downloading Files: ({currentfileindex} / {totalfilecount})\nCurrent: ({e_.BytesReceived / 1024} kb / {e_.TotalBytesToReceive / 1024} kb)" + " (" + downloadspeed + " kb/s)");
                                };
                                // The URL and the local path share the relative name, so
                                // AutoDecomp-TooBig/1/chunk-2.bytechunk lands in
                                // Recompile/AutoDecomp-TooBig/1/.
                                await client.DownloadFileTaskAsync($"{DownloadServer}/Decompiled/{downloadcontentname}", RecompileStoragePath + $"/{downloadcontentname}");
                            }
                        }



                        // Recompile
                        await UpdateProgressAsync(progressWindow, 0, "Recompiling decompiled structure");
                        // Runs the helper to turn the downloaded pieces back into program files.
                        Process FileSplitTools = new Process();
                        FileSplitTools.StartInfo.FileName = FileSplitToolsPath;
                        // Argument order is: the verb "recompile", the quoted output folder, the
                        // quoted folder of downloaded pieces, then the literal "True". Quoting
                        // keeps the spaces of the Program Files path inside each argument.
                        FileSplitTools.StartInfo.Arguments = "recompile \"" + NewProgramFilesPath + "\" \"" + RecompileStoragePath + "\" True";
                        // No Exited handler is attached; completion is detected by WaitForExit
                        // below.
                        FileSplitTools.EnableRaisingEvents = true;
                        FileSplitTools.Start();
                        // Blocks this thread-pool thread until the helper ends. The UI stays
                        // responsive because the window runs on its own thread.
                        FileSplitTools.WaitForExit();
                        // Leaves the "Recompiling" text as it is, since an empty task string means
                        // no text change.
                        await UpdateProgressAsync(progressWindow, 100, "");
                        // Read only after WaitForExit, when ExitCode is available.
                        int ExitCode = FileSplitTools.ExitCode;
                        Console.WriteLine($"File Split Tools Exited With Code: {ExitCode}");


                        // Check if FileSplitTools failed to recompile the update files
                        if (ExitCode != 0)
                        {
                            // Closes the progress window incase it was opened
                            if (Application.OpenForms.OfType<ProgressWindow>().Any())
                            {
                                // Same close-on-its-own-thread pattern as the other error paths.
                                Application.OpenForms.OfType<ProgressWindow>().First().Invoke(new MethodInvoker(() =>
                                {
                                    Application.OpenForms.OfType<ProgressWindow>().First().Close();
                                }));
                            }



                            MessageBox.Show("An error occured while trying to restructure update files.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // Exits with the staging folder still in place; the next update
                            // deletes it first.
                            Environment.Exit(0);
                        }


                        // Remove existing installation
                        await UpdateProgressAsync(progressWindow, 0, "Finalizing");
                        // Top-level files only; subfolders are handled by the loop that follows.
                        string[] files = Directory.GetFiles(MCModHandlerPath);
                        foreach (string filename in files)
                        {
                            // Delete all files except for the installer
                            if (Path.GetFullPath(filename) != Path.GetFullPath(Application.ExecutablePath))
                            {
                                // Any other file that is locked throws here and ends in the catch
                                // below, possibly after some files were already deleted.
                                File.Delete(filename);
                            }
                        }
                        // Every subfolder is removed except the staging folder, which still holds
                        // the new files.
                        string[] directorynames = Directory.GetDirectories(MCModHandlerPath);
                        foreach (string directoryname in directorynames)
                        {
                            // Skip the update directory
                            if (Path.GetFileName(directoryname) == "Update")
                            {
                                // Deleting this folder here would destroy the rebuilt files before
                                // they are copied.
                                continue;
                            }
                            // Recursive delete of the whole subfolder tree.
                            Directory.Delete(directoryname, true);
                        }

                        // Install new installation
                        CopyDirectory(NewProgramFilesPath, MCModHandlerPath);

                        // Remove update folder
                        Directory.Delete(UpdateFolderPath, true);



                        // The window is closed through BeginInvoke, which only queues the close;
                        // the program is started right after without waiting for it.
                        await UpdateProgressAsync(progressWindow, 100, "");
                        // Close Installer Progress window
                        progressWindow.BeginInvoke(new Action(() =>
                        {
                            // Runs on the window's own thread, which ends its ShowDialog loop.
                            progressWindow.Close();
                        }));


                        // Reopen the program
                        Process ReloadMCModHandler = new Process();
                        // Starts the freshly copied executable from the install folder before this
                        // installer exits.
                        ReloadMCModHandler.StartInfo.FileName = MCModHandlerPath + "/MCModHandler.exe";
                        ReloadMCModHandler.Start();

                        // Close the installer
                        Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        // Closes the progress window incase it was opened
                        if (Application.OpenForms.OfType<ProgressWindow>().Any())
                        {
                            // Invoke waits until the window is closed, so the message boxes below
                            // are not hidden behind it.
                            Application.OpenForms.OfType<ProgressWindow>().First().Invoke(new MethodInvoker(() =>
                            {
                                Application.OpenForms.OfType<ProgressWindow>().First().Close();
                            }));
                        }


                        // Shows the raw exception text first, then a second box offers to copy it.
                        MessageBox.Show(ex.ToString());



                        // Ask to copy exception message to clipboard
                        DialogResult result = MessageBox.Show("Failed to update. Try again later.\n\nWould you like to copy the exception message?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                        if (result == DialogResult.Yes)
                        {
                            // Clipboard access needs an STA thread, and thread-pool threads are
                            // MTA, so a dedicated STA thread sets the text and Join waits for it.
                            Thread clipboardThread = new Thread(() => Clipboard.SetText(ex.ToString()));
                            clipboardThread.SetApartmentState(ApartmentState.STA);
                            clipboardThread.Start();
                            clipboardThread.Join();
                        }
                        // The staging folder and a partly cleared install may remain after this
                        // exit.
                        Environment.Exit(0);
                    }
                }
                // INSTALLER - Don't use startup args
                else
                {

                    // Fresh install: register the uninstall entry, replace the folder, download
                    // into temp, rebuild into the install folder, register the file type and
                    // shortcut, then clean up.
                    try
                    {
                        // Registry AppPath
                        await UpdateProgressAsync(progressWindow, 0, "Registering to system registry");

                        // Writing under HKLM needs administrator rights; without them CreateSubKey
                        // throws and the catch below reports the failure. An existing key is
                        // opened and overwritten.
                        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\MCModHandler"))
                        {
                            if (key != null)
                            {
                                // The values that Windows shows in its installed-programs list.
                                key.SetValue("DisplayName", "MC Mod Handler");
                                // The icon shown is taken from the installer executable, not from
                                // the installed program.
                                key.SetValue("DisplayIcon", Application.ExecutablePath);
                                key.SetValue("Publisher", "VallaRel");
                                // Points to an uninstaller expected among the rebuilt files;
                                // nothing here checks that it exists.
                                key.SetValue("UninstallString", $"\"{MCModHandlerPath}/Uninstaller.exe\"");
                                key.SetValue("InstallLocation", MCModHandlerPath);
                                key.SetValue("DisplayVersion", "1.0");
                                // EstimatedSize is read in kilobytes, so 800 * 1024 = 819,200.
                                key.SetValue("EstimatedSize", 800 * 1024);  // 800MB
                            }
                            else
                            {
                                // Shown only if CreateSubKey returned null instead of throwing.
                                MessageBox.Show("An error occured registering the program to Windows.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                Environment.Exit(0);
                            }
                        }


                        // Remove existing installation
                        await UpdateProgressAsync(progressWindow, 100, "");
                        // Wiping the whole folder means no files from an earlier install are left
                        // behind when the helper writes the new ones.
                        if (Directory.Exists(MCModHandlerPath))
                        {
                            try
                            {
                                // Fails if any file in the folder is in use, for example by the
                                // running program.
                                Directory.Delete(MCModHandlerPath, true);
                            }
                            catch
                            {
                                // Exits after the uninstall registry entry was already written.
                                MessageBox.Show($"An installation of the program already existed however when trying to replace it something went wrong. Please make sure the program is NOT open before running the installer.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                Environment.Exit(0);
                            }
                        }



                        // Recreated empty because the helper writes the program files straight
                        // into it.
                        Directory.CreateDirectory(MCModHandlerPath);


                        // Go to installation part

                        // Create temp folder
                        string TempPath = Path.GetTempPath() + "mcmodhandler";
                        // Path.GetTempPath ends with a separator, so the concatenation gives a
                        // folder directly under the user's temp folder, cleared of leftovers from
                        // any earlier run.
                        if (Directory.Exists(TempPath))
                        {
                            // Clears leftovers from an earlier failed run.
                            Directory.Delete(TempPath, true);
                        }
                        // Downloads go here, unlike update mode, which stages inside the install
                        // folder.
                        Directory.CreateDirectory(TempPath);

                        // Recompile Storage TooBig
                        string RecompileTooBigStoragePath = TempPath + "/AutoDecomp-TooBig";
                        // As in update mode, these folders must exist before WebClient saves chunk
                        // files into them.
                        Directory.CreateDirectory(RecompileTooBigStoragePath);
                        for (int i = 1; i <= TooBigDecompCount; i++)
                        {
                            // One folder per oversized entry, numbered 1 to TooBigDecomps.
                            Directory.CreateDirectory(RecompileTooBigStoragePath + $"/{i}");
                        }




                        // 1-based counter, used only for the progress text.
                        int currentfileindex = 0;
                        // Total includes every zip, JSON descriptor, chunk and Log.json.
                        int totalfilecount = ContentDownloadLinks.Count;



                        // Download Files
                        DateTime downloadspeedelapsedtime = DateTime.Now;
                        // Shared by every per-file closure below, as in the update branch.
                        long downloadspeedlastbytesrecieved = 0;
                        long downloadspeed = 0;
                        // Sequential downloads; a single failure throws out to the catch and stops
                        // the install.
                        foreach (string downloadcontentname in ContentDownloadLinks)
                        {
                            // Incremented before each download.
                            currentfileindex++;
                            using (WebClient client = new WebClient())
                            {
                                // Resets the speed sample when a file finishes.
                                client.DownloadFileCompleted += (sender_, e_) =>
                                {
                                    // reset progress_speed elapsed time
                                    downloadspeedelapsedtime = DateTime.Now;
                                    // Zero, because the next file's byte counter restarts.
                                    downloadspeedlastbytesrecieved = 0;
                                };
                                // Progress text shows the file index, the current file size in kb
                                // and the last sampled speed.
                                client.DownloadProgressChanged += async (sender_, e_) =>
                                {
                                    // Update download speed
                                    if ((DateTime.Now - downloadspeedelapsedtime).TotalSeconds >= 1)
                                    {
                                        // Speed is the change in bytes over roughly one second,
                                        // converted to kb by integer division.
                                        downloadspeed = Math.Abs(e_.BytesReceived - downloadspeedlastbytesrecieved) / 1024;
                                        downloadspeedlastbytesrecieved = e_.BytesReceived;
                                        // The next sample is taken no sooner than one second from
                                        // now.
                                        downloadspeedelapsedtime = DateTime.Now;
                                    }

                                    // Percentage refers to the current file, not the whole set.
                                    await UpdateProgressAsync(progressWindow, e_.ProgressPercentage, $"Downloading Files: ({currentfileindex} / {totalfilecount})\nCurrent: ({e_.BytesReceived / 1024} kb / {e_.TotalBytesToReceive / 1024} kb)" + " (" + downloadspeed + " kb/s)");
                                };
                                // Saved under the temp folder with the same relative path the
                                // manifest gave.
                                await client.DownloadFileTaskAsync($"{DownloadServer}/Decompiled/{downloadcontentname}", TempPath + $"/{downloadcontentname}");
                            }
                        }



                        // Recompile
                        await UpdateProgressAsync(progressWindow, 0, "Recompiling decompiled structure");
                        // Same helper call as in update mode, but with the install folder itself
                        // as the output.
                        Process FileSplitTools = new Process();
                        FileSplitTools.StartInfo.FileName = FileSplitToolsPath;
                        // Output goes straight into the install folder, and the pieces are read
                        // from the temp folder.
                        FileSplitTools.StartInfo.Arguments = "recompile \"" + MCModHandlerPath + "\" \"" + TempPath + "\" True";
                        // Exit is detected with WaitForExit, not with an event handler.
                        FileSplitTools.EnableRaisingEvents = true;
                        FileSplitTools.Start();
                        // Blocks the worker thread until the rebuild ends.
                        FileSplitTools.WaitForExit();
                        // Sets the bar to 100 and leaves the text unchanged.
                        await UpdateProgressAsync(progressWindow, 100, "");
                        // Zero means success; any other value ends the install below.
                        int ExitCode = FileSplitTools.ExitCode;
                        // Diagnostic only.
                        Console.WriteLine($"File Split Tools Exited With Code: {ExitCode}");

                        // Check if FileSplitTools failed to recompile the program files
                        if (ExitCode != 0)
                        {
                            // Closes the progress window incase it was opened
                            if (Application.OpenForms.OfType<ProgressWindow>().Any())
                            {
                                // Closes the progress window on its own thread before the error
                                // box.
                                Application.OpenForms.OfType<ProgressWindow>().First().Invoke(new MethodInvoker(() =>
                                {
                                    Application.OpenForms.OfType<ProgressWindow>().First().Close();
                                }));
                            }



                            // Same message text as the update branch.
                            MessageBox.Show("An error occured while trying to restructure update files.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // Stops before the file type and shortcut are registered.
                            Environment.Exit(0);
                        }






                        // File-type registration writes under HKEY_CLASSES_ROOT, which also needs
                        // administrator rights.
                        await UpdateProgressAsync(progressWindow, 0, "Registering file types to system registry");
                        // Register File Types and Desktop Shortcut
                        string Extension = ".modp";
                        // The extension's default value names this ProgID, and the ProgID key
                        // holds the description, the icon and the open command.
                        string ProgID = "MCModHandler.ModProfileFile";
                        string Description = "MC Mod Profile";
                        string IconPath = MCModHandlerPath + "/modpicon.ico";  // Specify the path to the icon file
                        // Executable that the open command and the shortcut both point to.
                        string ApplicationPath = MCModHandlerPath + "/MCModHandler.exe";


                        // Register file type
                        using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(Extension))
                        {
                            // Each null check skips only that step; nothing reports a skipped key.
                            if (key != null)
                            {
                                // string.Empty addresses the key's default value, which is where
                                // Windows looks up the ProgID of an extension.
                                key.SetValue(string.Empty, ProgID);
                            }
                        }
                        // CreateSubKey opens the key if it already exists, so a reinstall
                        // overwrites the values.
                        using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(ProgID))
                        {
                            if (key != null)
                            {
                                // The default value of the ProgID key is the type name shown in
                                // Explorer.
                                key.SetValue(string.Empty, Description);

                                // Sets the associated icon
                                using (RegistryKey defaultIconKey = key.CreateSubKey("DefaultIcon"))
                                {
                                    // The default value of DefaultIcon is the icon file path.
                                    if (defaultIconKey != null)
                                    {
                                        defaultIconKey.SetValue(string.Empty, IconPath);
                                    }
                                }

                                // Add shell open command
                                using (RegistryKey shellKey = key.CreateSubKey("shell"))
                                {
                                    // Builds the shell\open\command key path, one level at a time.
                                    if (shellKey != null)
                                    {
                                        using (RegistryKey openKey = shellKey.CreateSubKey("open"))
                                        {
                                            if (openKey != null)
                                            {
                                                using (RegistryKey commandKey = openKey.CreateSubKey("command"))
                                                {
                                                    if (commandKey != null)
                                                    {
                                                        // Explorer replaces %1 with the opened file's path.
                                                        // Both parts are quoted so that paths with spaces
                                                        // reach the program as single arguments.
                                                        commandKey.SetValue(string.Empty, $"\"{ApplicationPath}\" \"%1\"");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }


                        // Register Desktop shortcut
                        CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"/MCModHandler.lnk", MCModHandlerPath + "/MCModHandler.exe", MCModHandlerPath);


                        // Sent after the registry writes so that Explorer refreshes its
                        // associations and icons.
                        SHChangeNotify(ShellNotifyConstants.SHCNE_ASSOCCHANGED, ShellNotifyConstants.SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);



                        // Fixed 50 percent while the temp folder is removed.
                        await UpdateProgressAsync(progressWindow, 50, "Cleaning up");
                        // Complete install
                        Directory.Delete(TempPath, true);



                        // Close Installer Progress window
                        progressWindow.BeginInvoke(new Action(() =>
                        {
                            // Queued on the window's thread; the question box below does not wait
                            // for it.
                            progressWindow.Close();
                        }));

                        // Launching is optional; either answer ends in exit.
                        DialogResult result = MessageBox.Show("Successfully Installed! Would you like to start the program?", "Info", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                        if (result == DialogResult.Yes)
                        {
                            Process ReloadMCModHandler = new Process();
                            ReloadMCModHandler.StartInfo.FileName = MCModHandlerPath + "/MCModHandler.exe";
                            // Starts the newly installed executable.
                            ReloadMCModHandler.Start();
                        }
                        // Exits with code 0 whether or not the program was started.
                        Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        // Closes the progress window incase it was opened
                        if (Application.OpenForms.OfType<ProgressWindow>().Any())
                        {
                            // Invoke waits for the close before the error box is shown.
                            Application.OpenForms.OfType<ProgressWindow>().First().Invoke(new MethodInvoker(() =>
                            {
                                Application.OpenForms.OfType<ProgressWindow>().First().Close();
                            }));
                        }



                        // No raw exception box here, unlike the update branch; the text is only
                        // offered for the clipboard.
                        DialogResult copy = MessageBox.Show("Install process failed.\n\nWould you like to copy the exception message?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                        if (copy == DialogResult.Yes)
                        {
                            // Clipboard needs an STA thread, so a dedicated one is created and
                            // joined.
                            Thread clipboardThread = new Thread(() => Clipboard.SetText(ex.ToString()));
                            clipboardThread.SetApartmentState(ApartmentState.STA);
                            clipboardThread.Start();
                            clipboardThread.Join();
                        }
                        // Partly installed files and registry entries may remain after this exit.
                        Environment.Exit(0);
                    }

                }

            });
        }



        /// <summary>
        /// Creates a .lnk file through the late-bound WScript.Shell COM object. If that type cannot
        /// be resolved, nothing happens.
        /// </summary>
        private static void CreateShortcut(string shortcutPath, string targetPath, string workingDirectory)
        {
            // Stays null when the ProgID is not registered, which skips shortcut creation.
            Type shell = null;
            try
            {
                // Returns null rather than throwing when the ProgID is unknown; the null check
                // below handles that case.
                shell = Type.GetTypeFromProgID("WScript.Shell");
            } catch (NotImplementedException) {/* No COM to make WScript.Shell with: no shortcut, as when it isn't registered */}
            if (shell != null)
            {
                // Creates the COM object; its members are reached only through InvokeMember
                // reflection.
                object WScriptShell = Activator.CreateInstance(shell);
                if (WScriptShell != null)
                {
                    // CreateShortcut returns a shortcut object for the given path. Nothing is
                    // written to disk until Save.
                    object ShortCut = WScriptShell.GetType().InvokeMember("CreateShortcut", System.Reflection.BindingFlags.InvokeMethod, null, WScriptShell, new object[] { shortcutPath });
                    if (ShortCut != null)
                    {
                        // Sets the target and the working directory, so the program starts in its
                        // install folder.
                        ShortCut.GetType().InvokeMember("TargetPath", System.Reflection.BindingFlags.SetProperty, null, ShortCut, new object[] { targetPath });
                        ShortCut.GetType().InvokeMember("WorkingDirectory", System.Reflection.BindingFlags.SetProperty, null, ShortCut, new object[] { workingDirectory });
                        // Save writes the .lnk file, overwriting any shortcut already at that
                        // path.
                        ShortCut.GetType().InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, ShortCut, null);
                    }
                }
            }
        }




        /// <summary>
        /// Sends a progress value and text to the window without blocking the caller. Defaults mean
        /// no change: progress -1 leaves the bar alone and task "" leaves the text alone, so
        /// (window, 100, "") moves only the bar.
        /// </summary>
        private static async Task UpdateProgressAsync(ProgressWindow progressWindow, int progress = -1, string task = "")
        {
            // SetProgress
            await Task.Run(() =>
            {
                // BeginInvoke only queues the update. The await returns once it is posted, not
                // once the window has repainted.
                try
                {
                    // BeginInvoke throws if the window's handle is gone or not yet created; the
                    // empty catch absorbs this.
                    progressWindow.BeginInvoke(new Action(() =>
                    {
                        if (progress != -1)
                        {
                            // ProgressBar.Value throws for values outside the bar's Minimum to
                            // Maximum range, and that exception is raised on the window's thread,
                            // not in this try.
                            progressWindow.ProgressBar.Value = progress;
                        }
                        if (task != "")
                        {
                            // Replaces the whole label text, including line breaks from the
                            // download messages.
                            progressWindow.ProgressTask.Text = task;
                        }
                    }));
                } catch {/* Executed when the progress window gets closed while this async method is trying to update it*/}
            });
        }




        /// <summary>
        /// Copies a folder tree. Recursion happens whatever the flag says: Recursive decides only
        /// whether an existing destination is deleted first and whether files overwrite. When it is
        /// false, a file already in the destination makes CopyTo throw IOException.
        /// </summary>
        public static void CopyDirectory(string sourceDir, string destDir, bool Recursive = false)
        {
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDir);

            // Check if the source directory exists
            if (!dir.Exists)
                throw new DirectoryNotFoundException($"Source directory does not exist or could not be found: {sourceDir}");

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If recursive and the destination directory exists, remove it to avoid conflicts
            if (Recursive)
            {
                // Deletes the whole destination tree before copying, so no stale files remain.
                if (Directory.Exists(destDir))
                    Directory.Delete(destDir, true);
            }

            // Create the destination directory
            Directory.CreateDirectory(destDir);

            // Get the files in the source directory and copy to the destination directory
            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = Path.Combine(destDir, file.Name);
                // The second argument is the overwrite flag, so the Recursive value also controls
                // overwriting.
                file.CopyTo(targetFilePath, Recursive);
            }

            // Copy all subdirectories and their contents
            foreach (DirectoryInfo subDir in dirs)
            {
                string newDestDir = Path.Combine(destDir, subDir.Name);
                // The flag is passed down, so every level follows the same delete and overwrite
                // rule.
                CopyDirectory(subDir.FullName, newDestDir, Recursive);
            }
        }









        /// <summary>
        /// Tries to open each file exclusively for reading; every opened file is closed right away. Reports whether a file is in use and the IOException that showed it.
        /// </summary>
        /// <param name="Files">A file path, an array of file paths, or a directory path - must be passed as string or array</param>
        /// <param name="IsDirectory">Whether files parameter is a directory (bulk file scan -  will loop through files in the directory and its subdirectories)</param>
        /// <returns>A dictionary with "Result" (whether a file is in use) and "Exception" (the IOException raised for it)</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        internal static Dictionary<string, dynamic> CheckIfFileIsBeingUsed(dynamic Files, bool IsDirectory)
        {
            // Result flags start as not in use, and the placeholder exception is returned as it is
            // when no file is in use.
            bool IsAFileInUse = false;
            // Replaced only when an exclusive open throws an IOException.
            IOException fileException = new IOException("");

            // Only null is rejected here; type checks happen in IsFile or in the directory branch.
            if (Files == null)
            {
                throw new ArgumentNullException("Files argument cannot be null. It must be an array or singular string");
            }
            // Non-directory mode accepts a single path or an array of paths.
            if (!IsDirectory)
            {
                IsFile(Files, ref IsAFileInUse, ref fileException);
            }
            else
            {
                // Exact type check; directory mode accepts only a single string path, not an
                // array.
                if (Files.GetType() == typeof(String))
                {
                    if (Directory.Exists(Files))
                    {
                        // Walks the folder tree depth-first and stops at the first file found in
                        // use.
                        IsFilesInDirectory((string)Files, ref IsAFileInUse, ref fileException);
                    }
                    else
                    {
                        // A missing directory throws, whereas in file mode a missing file is
                        // silently skipped.
                        throw new DirectoryNotFoundException("The directory provided in the Files argument doesn't exist");
                    }
                }
                else
                {
                    // Raised for arrays and any other non-string value in directory mode.
                    throw new ArgumentException("The Files argument provided was not a string");
                }
            }

            // Values are dynamic, so callers read Result as bool and Exception as IOException
            // without a cast.
            return new Dictionary<string, dynamic>()
            {
                {"Result", IsAFileInUse },
                {"Exception", fileException }
            };
        }
        /// <summary>
        /// Writes its finding through the ref parameters rather than returning it, so
        /// IsFilesInDirectory can share the same flags across folders.
        /// </summary>
        private static void IsFile(dynamic ScanningFiles, ref bool IsAFileInUse, ref IOException fileException)
        {
            // Stays false if the value is neither a string nor an array, which triggers the
            // ArgumentException at the end.
            bool IsFileType = false;


            // Scanning currentFile var is a file
            if (ScanningFiles.GetType() == typeof(string))
            {
                // A single path; if it does not exist, the result stays as it was.
                IsFileType = true;
                try
                {
                    // Missing files are skipped and never count as in use.
                    if (File.Exists(ScanningFiles))
                    {
                        // FileShare.None asks for exclusive access, so any other open handle makes
                        // this throw IOException. The empty using closes the file at once.
                        using (File.Open(ScanningFiles, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                        }
                    }
                }
                catch (IOException ex)
                {
                    // Only IOException counts; for example an UnauthorizedAccessException is not
                    // caught and reaches the caller.
                    IsAFileInUse = true;
                    fileException = ex;
                }
            }

            // Scanning currentFile var is an array
            if (ScanningFiles.GetType().IsArray)
            {
                // Arrays are checked in two passes: type first, then the open attempts.
                IsFileType = true;

                // Every element is checked before any file is opened, so an array with a
                // non-string element throws without trying any file.
                foreach (dynamic scanfile in ScanningFiles)
                {
                    if (scanfile.GetType() != typeof(string))
                    {
                        throw new ArgumentException("If Files argument is an array, it must only contain strings");
                    }
                }

                // Opens files in array order and stops at the first one in use.
                foreach (dynamic scanfile in ScanningFiles)
                {
                    // Cast is safe here because the first pass checked every element.
                    string fileName = (string)scanfile;

                    try
                    {
                        // Missing paths in the array are skipped.
                        if (File.Exists(fileName))
                        {
                            // Same exclusive open as the single-file case; the handle is disposed
                            // at once.
                            using (File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                            {
                            }
                        }
                    }
                    catch (IOException ex)
                    {
                        // Example: for ["a.txt", "b.txt"] with a.txt locked, the result is true,
                        // the exception is a.txt's, and b.txt is never tried.
                        IsAFileInUse = true;
                        fileException = ex;
                        // Stops at the first file in use; the files after it are not checked.
                        break;
                    }
                }
            }


            // Reached only for values that are neither a string nor an array.
            if (!IsFileType)
            {
                throw new ArgumentException("Files argument must be an array or string");
            }
        }
        /// <summary>
        /// Checks a folder's own files first, then each subfolder in turn, sharing one pair of
        /// result flags through ref.
        /// </summary>
        private static void IsFilesInDirectory(string directory, ref bool IsAFileInUse, ref IOException fileException)
        {
            // Get the list of files in the current directory
            IsFile(Directory.GetFiles(directory), ref IsAFileInUse, ref fileException);

            // Skips the subfolders once a file in this folder is in use.
            if (IsAFileInUse)
            {
                return;
            }

            // Recursively walk through each subdirectory
            foreach (var subdirectory in Directory.GetDirectories(directory))
            {
                // Recursion reuses the same ref flags, so a hit deep in the tree is seen here at
                // once.
                IsFilesInDirectory(subdirectory, ref IsAFileInUse, ref fileException);
                if (IsAFileInUse)
                {
                    // Stops scanning the remaining subfolders after the first file in use.
                    break;
                }
            }
        }



    }



}
