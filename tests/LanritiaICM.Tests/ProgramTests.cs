/*
 * Tests RestartApp, ImportConfig and FirstRun as processes under Mono. Install copies a built
 * program into a fresh folder beside a script named LanritiaICM.exe that leaves a started file,
 * and Run starts the program by a backslash path, with optional windir and ProgramData, so its own
 * folder, its system tools and its data folder all lie in temp folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace LanritiaICM.Tests
{
    /// <summary>
    /// Runs the console programs as installed: under Mono, from a folder of their own, their path given
    /// Windows-style, beside a LanritiaICM.exe script that marks that it was started.
    /// </summary>
    [Collection("Data folder")]
    public class ProgramTests
    {
        private static string Install(string program)
        {
            var dir = Helpers.NewFolder();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program), Path.Combine(dir, program));
            Helpers.WriteScript(Path.Combine(dir, "LanritiaICM.exe"), "touch \"$(dirname \"$0\")/started\"");
            return dir;
        }

        private static void Run(string dir, string program, string args = "", string windir = null, string programData = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + dir + "\\" + program + "\" " + args) { UseShellExecute = false };
            // MONO_IOMAP=all lets Mono accept the backslashes in this path and in paths the
            // program builds.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (windir != null) psi.EnvironmentVariables["windir"] = windir;
            if (programData != null) psi.EnvironmentVariables["ProgramData"] = programData;
            using (var p = Process.Start(psi)) p.WaitForExit();
        }

        [Fact]
        public void RestartAppStartsTheMonitorFromItsOwnFolder()
        {
            var dir = Install("RestartApp.exe");
            // RestartApp swaps its own file name for LanritiaICM.exe, so the script beside it
            // runs.
            Run(dir, "RestartApp.exe");
            Assert.True(Helpers.WaitFor(() => File.Exists(Path.Combine(dir, "started"))));
        }

        [Fact]
        public void ImportConfigReplacesTheSettingsKeepingABackup()
        {
            var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lanritia", "LanritiaICM");
            Directory.CreateDirectory(data);
            var settings = Path.Combine(data, "Settings.xml");
            File.WriteAllText(settings, "current");
            File.WriteAllText(settings + ".old", "older");
            var dir = Install("ImportConfig.exe");
            try
            {
                Run(dir, "ImportConfig.exe");
                // Gives a monitor started in error time to leave its started file before the
                // asserts.
                Thread.Sleep(500);
                // Without a file argument nothing changes and the monitor is not started.
                Assert.Equal("current", File.ReadAllText(settings));
                Assert.Equal("older", File.ReadAllText(settings + ".old"));
                Assert.False(File.Exists(Path.Combine(dir, "started")));

                File.WriteAllText(Path.Combine(dir, "imported.xml"), "imported");
                Run(dir, "ImportConfig.exe", "\"" + Path.Combine(dir, "imported.xml") + "\"");
                // The current settings become the .old backup, the given file becomes
                // Settings.xml, and the monitor starts.
                Assert.Equal("imported", File.ReadAllText(settings));
                Assert.Equal("current", File.ReadAllText(settings + ".old"));
                Assert.True(Helpers.WaitFor(() => File.Exists(Path.Combine(dir, "started"))));

                File.Delete(settings);
                // With no Settings.xml to back up, the import still copies the file and the
                // existing backup stays.
                Run(dir, "ImportConfig.exe", "\"" + Path.Combine(dir, "imported.xml") + "\"");
                Assert.Equal("imported", File.ReadAllText(settings));
                Assert.Equal("current", File.ReadAllText(settings + ".old"));
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void FirstRunGrantsTheDataFolderAndSetsStrongCrypto()
        {
            var windir = Helpers.NewFolder();
            var system32 = Path.Combine(windir, "system32");
            Directory.CreateDirectory(system32);
            var calls = Path.Combine(windir, "calls.txt");
            // Fake icacls and reg in the temp windir log each call to calls.txt; icacls writes
            // done only after 0.3 seconds, so overlapping runs would show.
            Helpers.WriteScript(Path.Combine(system32, "icacls.exe"), "echo \"icacls $*\" >> \"" + calls + "\"; sleep 0.3; echo done >> \"" + calls + "\"");
            Helpers.WriteScript(Path.Combine(system32, "reg.exe"), "echo \"reg $*\" >> \"" + calls + "\"");
            var programData = Helpers.NewFolder();
            var dir = Install("FirstRun.exe");

            Run(dir, "FirstRun.exe", windir: windir, programData: programData);

            // 7 lines: 3 icacls calls, each with its done line, plus 1 reg call.
            Assert.True(Helpers.WaitFor(() => File.Exists(calls) && File.ReadAllLines(calls).Length == 7));
            var lines = File.ReadAllLines(calls);
            // each icacls run ends before the next starts
            var runs = lines.Where(l => !l.StartsWith("reg ")).ToList();
            // With the reg lines removed the log must read icacls, done three times over; a run
            // started before the last one ended would put an icacls line at an odd index.
            Assert.Equal(new[] { "done", "done", "done" }, new[] { runs[1], runs[3], runs[5] });
            Assert.Equal(3, lines.Count(l => l.StartsWith("icacls " + programData)));
            Assert.Single(lines, l => l.StartsWith("reg ADD ") && l.Contains("/v SchUseStrongCrypto /t REG_DWORD /d 1"));
            // Two of the three icacls calls grant Users modify and write, recursively.
            Assert.Equal(2, lines.Count(l => l.Contains("/grant Users:(M,W) /T")));
        }
    }
}
