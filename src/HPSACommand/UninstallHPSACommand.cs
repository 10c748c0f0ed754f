/*
 * Either stops the processes in the support framework folder or runs UninstallHPSA.exe from that
 * folder with the parameter.
 */
using System.IO;

namespace HPSACommand
{
    class UninstallHPSACommand : ICommand
    {
        public int Execute(string parameter)
        {
            if (!string.IsNullOrEmpty(parameter))
            {
                // A switch anywhere in the text, in any case, counts. E.g. "/x /KillProcess" kills
                // the processes and returns 0 without running the uninstaller.
                if (parameter.ToLowerInvariant().Contains("/killprocess") ||
                    parameter.ToLowerInvariant().Contains("-killprocess"))
                {
                    ProcessUtil.KillProcessesInHPSFFolder();
                    return 0;
                }
            }
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.SupportFrameworkPath, @"UninstallHPSA.exe"),
                parameter);
        }
    }
}
