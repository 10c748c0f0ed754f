/*
 * Starts msdt.exe from the system directory with the networking diagnostic package in the Windows
 * folder. It waits for msdt.exe without a time limit and returns its exit code, or a RunProcess
 * failure code.
 */
using System;
using System.IO;

namespace HPSACommand
{
    class WindowsNetworkDiagCommand : ICommand
    {
        /// <summary>
        /// Execute command
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>
        /// Return the msdt.exe’s exit code.
        /// </returns>
        public int Execute(string parameter)
        {
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"diagnostics\system\networking\");
            string msdtFilePath = Path.Combine(Environment.SystemDirectory, "msdt.exe");
            // isThirdParty is true, so RunProcess skips its signature check for msdt.exe.
            return ProcessUtil.RunProcess(msdtFilePath, "-skip TRUE -path " + filePath + " -ep NetworkMoSet", false, 0, true, "", true);
        }
    }
}
