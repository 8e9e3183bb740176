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
            var path1 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Lanritia\\LanritiaICM\\");

            if (args.Length == 0)
                return;

            if (File.Exists(Path.Combine(path1, "Settings.xml")))
            {
                try
                {
                    File.Move(Path.Combine(path1, "Settings.xml"), Path.Combine(path1,
                        "Settings.xml.old"));
                }
                catch (Exception)
                {
                    File.Delete(Path.Combine(path1, "Settings.xml.old"));
                    File.Move(Path.Combine(path1, "Settings.xml"), Path.Combine(path1,
                        "Settings.xml.old"));
                }
            }

            File.Copy(args[0], Path.Combine(path1, "Settings.xml"));


            var path2 = Assembly.GetExecutingAssembly().Location;

            var etFile = path2.Substring(0, path2.LastIndexOf("\\", StringComparison.Ordinal)) + "\\LanritiaICM.exe";

            new Process {StartInfo = {FileName = etFile}}.Start();
        }
    }
}
