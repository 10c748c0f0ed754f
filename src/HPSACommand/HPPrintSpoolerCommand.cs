/*
 * Starts the print spooler tool from its folder under ResourcesPath and returns the RunProcess
 * result. A power-user account gets code 21 instead, and nothing is started.
 */
using System.IO;

namespace HPSACommand
{
    class HPPrintSpoolerCommand : ICommand
    {
        public int Execute(string parameter)
        {
            if (SecurityUtils.IsPowerUserAccount())
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Current user account is Power User. Return error code 21.");
                }
                return 21;
            }
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.ResourcesPath, @"HPPrintSpooler\HPPrintSpooler.exe"),
                parameter);
        }
    }
}
