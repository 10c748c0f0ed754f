/*
 * Starts the warranty checker in its folder under ResourcesPath with the caller's parameter and
 * returns the RunProcess result. A power-user account gets code 21 instead, and nothing is
 * started.
 */
using System.IO;

namespace HPSACommand
{
    class HPWarrantyCheckerCommand : ICommand
    {
        public int Execute(string parameter)
        {
            if (SecurityUtils.IsPowerUserAccount())
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("HPWarrantyCheckerCommand - Execute() - Current user account is Power User. Return error code 21.");
                }
                return 21;
            }
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.ResourcesPath, @"HPWarrantyCheck\HPWarrantyChecker.exe"),
                parameter);
        }
    }
}
