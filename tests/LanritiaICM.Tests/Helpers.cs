/*
 * Test utilities: a fresh temp folder named by a GUID, an executable shell script, and a poll that
 * waits about ten seconds at most for a condition.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace LanritiaICM.Tests
{
    public static class Helpers
    {
        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void WriteScript(string path, string body)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // Waits for chmod so the script is already executable when the caller runs it.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        public static bool WaitFor(Func<bool> done)
        {
            // Up to 100 tries 100 ms apart, then one last check, so a condition met during the
            // final sleep still counts.
            for (var i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
            return done();
        }
    }
}
