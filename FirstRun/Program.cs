/*
 * Opens the shared LanritiaICM data folder under ProgramData to all users and turns on strong
 * cryptography for .NET 4 networking. The three icacls runs go in order, each awaited, so the
 * grants land on a folder that no longer inherits; reg.exe runs last and is not awaited.
 */
using System;
using System.Diagnostics;

namespace FirstRun
{
    class Program
    {
        static void Main()
        {
            // The :d switch stops inheritance but keeps the inherited entries as explicit ones.
            var disableInheritance = new Process { StartInfo = { FileName = Environment.ExpandEnvironmentVariables("%windir%\\system32\\icacls.exe"), Arguments = Environment.ExpandEnvironmentVariables("%ProgramData%\\Lanritia\\LanritiaICM /inheritance:d") } };
            disableInheritance.Start();
            disableInheritance.WaitForExit();
            var grantContents = new Process { StartInfo = { FileName = Environment.ExpandEnvironmentVariables("%windir%\\system32\\icacls.exe"), Arguments = Environment.ExpandEnvironmentVariables("%ProgramData%\\Lanritia\\LanritiaICM\\* /grant Users:(M,W) /T") } };
            grantContents.Start();
            grantContents.WaitForExit();
            var grantFolder = new Process { StartInfo = { FileName = Environment.ExpandEnvironmentVariables("%windir%\\system32\\icacls.exe"), Arguments = Environment.ExpandEnvironmentVariables("%ProgramData%\\Lanritia\\LanritiaICM /grant Users:(M,W) /T") } };
            grantFolder.Start();
            grantFolder.WaitForExit();
            // /reg:64 writes to the 64-bit registry view even from a 32-bit process.
            new Process { StartInfo = { FileName = Environment.ExpandEnvironmentVariables("%windir%\\system32\\reg.exe"), Arguments = "ADD HKLM\\SOFTWARE\\Microsoft\\.NETFramework\\v4.0.30319 /v SchUseStrongCrypto /t REG_DWORD /d 1 /reg:64" } }.Start();
        }
    }
}
