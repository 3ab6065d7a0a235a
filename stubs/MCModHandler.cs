// Stand-in for MCModHandler.exe, the program that the installer installs and starts, which can't be had here.
// It shows that it was started by writing Started.txt, with the path it was started from, into its current folder
// (the installer's: under Mono the installer's "\VallaRel/..." path makes its own location unreliable), then ends.
using System;
using System.IO;

static class MCModHandler
{
    static void Main(string[] args)
    {
        File.WriteAllText("Started.txt", "MCModHandler started from " + Environment.GetCommandLineArgs()[0] + Environment.NewLine);
    }
}
