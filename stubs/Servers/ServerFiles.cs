// Part of the stand-in servers: finds their data files (Game/Data, Cdn/versions.txt) beside these sources, or under
// stubs/Servers above the running exe.
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Servers
{
    static class ServerFiles
    {
        /// <summary>The file or folder at <paramref name="relative"/> under stubs/Servers.</summary>
        public static string Find(string relative)
        {
            string beside = Path.Combine(SourceDir(), relative);
            if (File.Exists(beside) || Directory.Exists(beside))
                return beside;
            for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
            {
                string p = Path.Combine(d.FullName, "stubs", "Servers", relative);
                if (File.Exists(p) || Directory.Exists(p))
                    return p;
            }
            throw new FileNotFoundException("stubs/Servers/" + relative);
        }

        static string SourceDir([CallerFilePath] string self = "")
        {
            return Path.GetDirectoryName(self) ?? "";
        }
    }
}
