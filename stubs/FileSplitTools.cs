// Stand-in for FileSplitTools.exe, which can't be had here. It does for real the one call that the installer makes:
//   FileSplitTools.exe recompile "<output folder>" "<pieces folder>" True
// It unpacks every decomp-N.zip of the pieces folder into the output folder, joins the chunks of each big file
// (AutoDecomp-TooBig/N.json, then AutoDecomp-TooBig/N/chunk-K.bytechunk in order) into the file that N.json names,
// checks that every file that Log.json lists has the size it gives, and exits non-zero when it cannot.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Web.Script.Serialization;

static class FileSplitTools
{
    static int Main(string[] args)
    {
        if (args.Length != 4 || args[0] != "recompile")
        {
            Console.Error.WriteLine("usage: FileSplitTools.exe recompile \"<output folder>\" \"<pieces folder>\" True");
            return 2;
        }
        string output = args[1], pieces = args[2];
        var json = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
        try
        {
            Directory.CreateDirectory(output);
            foreach (string zip in Directory.GetFiles(pieces, "decomp-*.zip"))
            {
                ZipFile.ExtractToDirectory(zip, output);
            }

            string tooBig = Path.Combine(pieces, "AutoDecomp-TooBig");
            for (int i = 1; File.Exists(Path.Combine(tooBig, i + ".json")); i++)
            {
                var info = json.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(tooBig, i + ".json")));
                string target = Path.Combine(output, (string)info["Path"]);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (FileStream file = File.Create(target))
                {
                    for (int k = 1; k <= (int)info["Chunks"]; k++)
                    {
                        using (FileStream chunk = File.OpenRead(Path.Combine(tooBig, i.ToString(), "chunk-" + k + ".bytechunk")))
                        {
                            chunk.CopyTo(file);
                        }
                    }
                }
            }

            var log = json.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(pieces, "Log.json")));
            foreach (var entry in log)
            {
                if (new FileInfo(Path.Combine(output, entry.Key)).Length != Convert.ToInt64(entry.Value))
                {
                    throw new InvalidDataException(entry.Key + " is not the size that Log.json gives");
                }
            }
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("recompile failed: " + e.Message);
            return 1;
        }
    }
}
