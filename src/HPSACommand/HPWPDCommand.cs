/*
 * Starts HPWPD.exe from ModulesPath with the parameter and returns the RunProcess result. A
 * power-user account gets code 21 instead, logged when debug is on.
 */
using System.IO;

namespace HPSACommand
{
    class HPWPDCommand : ICommand
    {
        public int Execute(string parameter)
        {
            if (SecurityUtils.IsPowerUserAccount())
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("HPWPDCommand - Execute() - Current user account is Power User. Return error code 21.");
                }
                return 21;
            }
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.ModulesPath, @"HPWPD.exe"),
                parameter);
        }
    }
}
