/*
 * Imports the settings file named by the first argument into the data folder, then starts the
 * monitor. With no argument, it does nothing. An existing Settings.xml is first renamed to
 * Settings.xml.old. If that move throws, for instance because an old backup already exists, the
 * backup is deleted and the move is tried again.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace ImportConfig
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Lanritia\\LanritiaICM\\");

            if (args.Length == 0)
                return;

            if (File.Exists(Path.Combine(dataFolder, "Settings.xml")))
            {
                try
                {
                    File.Move(Path.Combine(dataFolder, "Settings.xml"), Path.Combine(dataFolder,
                        "Settings.xml.old"));
                }
                catch (Exception)
                {
                    File.Delete(Path.Combine(dataFolder, "Settings.xml.old"));
                    File.Move(Path.Combine(dataFolder, "Settings.xml"), Path.Combine(dataFolder,
                        "Settings.xml.old"));
                }
            }

            File.Copy(args[0], Path.Combine(dataFolder, "Settings.xml"));


            var currentPath = Assembly.GetExecutingAssembly().Location;

            // The monitor is LanritiaICM.exe in this program's own folder.
            var monitorPath = currentPath.Substring(0, currentPath.LastIndexOf("\\", StringComparison.Ordinal)) + "\\LanritiaICM.exe";

            new Process {StartInfo = {FileName = monitorPath}}.Start();
        }
    }
}
