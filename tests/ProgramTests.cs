/*
 * Tests Program.CopyDirectory and Program.CheckIfFileIsBeingUsed against a tree built for each
 * test: source/a.txt and source/sub/b.txt under a unique temp folder. Dispose deletes that folder
 * along with everything the tests wrote. Each test checks normal results first and refused
 * arguments last.
 */
using System;
using System.IO;
using Xunit;

namespace MCModHandler_Installer.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "program-test-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(folder + "/source/sub");
            File.WriteAllText(folder + "/source/a.txt", "new a");
            File.WriteAllText(folder + "/source/sub/b.txt", "new b");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CopyDirectoryCopiesTheTreeReplacesWhenRecursiveAndRefusesAMissingSource()
        {
            Program.CopyDirectory(folder + "/source", folder + "/plain");
            Assert.Equal("new b", File.ReadAllText(folder + "/plain/sub/b.txt"));
            // Without Recursive a file that is already there is not overwritten.
            Assert.Throws<IOException>(() => Program.CopyDirectory(folder + "/source", folder + "/plain"));

            Directory.CreateDirectory(folder + "/replaced");
            File.WriteAllText(folder + "/replaced/a.txt", "old a");
            File.WriteAllText(folder + "/replaced/old.txt", "old");
            // With true the destination is replaced: a.txt is overwritten, and old.txt, which
            // source lacks, is removed.
            Program.CopyDirectory(folder + "/source", folder + "/replaced", true);
            Assert.Equal("new a", File.ReadAllText(folder + "/replaced/a.txt"));
            Assert.Equal("new b", File.ReadAllText(folder + "/replaced/sub/b.txt"));
            Assert.False(File.Exists(folder + "/replaced/old.txt"));

            // A missing source fails before anything is made, so the destination is never created.
            Assert.Throws<DirectoryNotFoundException>(() => Program.CopyDirectory(folder + "/missing", folder + "/other", true));
            Assert.False(Directory.Exists(folder + "/other"));
        }

        [Fact]
        public void CheckIfFileIsBeingUsedFindsAHeldFileAndRefusesWrongArguments()
        {
            string free = folder + "/source/a.txt", held = folder + "/source/sub/b.txt";
            // Results are read by key, and Result holds the verdict. With true as the second
            // argument, the path is a folder whose files are all checked.
            Assert.False(Program.CheckIfFileIsBeingUsed(free, false)["Result"]);
            Assert.False(Program.CheckIfFileIsBeingUsed(folder + "/source", true)["Result"]);
            // FileShare.None holds b.txt, so every other open of it fails until the using block
            // ends.
            using (File.Open(held, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                var single = Program.CheckIfFileIsBeingUsed(held, false);
                Assert.True(single["Result"]);
                Assert.NotEqual("", single["Exception"].Message);
                // An array of paths counts as in use if any entry is; the folder check also finds
                // b.txt inside sub.
                Assert.True(Program.CheckIfFileIsBeingUsed(new[] { free, held }, false)["Result"]);
                Assert.True(Program.CheckIfFileIsBeingUsed(folder + "/source", true)["Result"]);
            }

            // Null, a non-string entry, a non-path value, an array combined with the folder flag,
            // and a missing folder are each refused with an exception.
            Assert.Throws<ArgumentNullException>(() => Program.CheckIfFileIsBeingUsed(null, false));
            Assert.Throws<ArgumentException>(() => Program.CheckIfFileIsBeingUsed(new object[] { free, 1 }, false));
            Assert.Throws<ArgumentException>(() => Program.CheckIfFileIsBeingUsed(1, false));
            Assert.Throws<ArgumentException>(() => Program.CheckIfFileIsBeingUsed(new[] { folder }, true));
            Assert.Throws<DirectoryNotFoundException>(() => Program.CheckIfFileIsBeingUsed(folder + "/missing", true));
        }
    }
}
