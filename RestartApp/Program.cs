using System.Diagnostics;
using System.Reflection;

namespace RestartApp
{
    class Program
    {
        static void Main()
        {
            //Path where current executable is
            var currentPath = Assembly.GetExecutingAssembly().Location;
            
            //Path where all icm are, only change to LanritiaICM.exe
            // Gets the file path and replaces the filename with LanritiaICM.exe. This is universal for which ICM is being replaced.
            string updatedPath = currentPath.Substring(0, currentPath.LastIndexOf(@"\", System.StringComparison.Ordinal)) + @"\LanritiaICM.exe";
            new Process { StartInfo = { FileName = updatedPath } }.Start();
        }
    }
}
