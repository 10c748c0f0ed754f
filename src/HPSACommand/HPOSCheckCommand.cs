/*
 * Starts the OS check tool under ResourcesPath with the parameter and returns the RunProcess
 * result. Code 21 is returned only for a power user who is not also an administrator.
 */
using System.IO;

namespace HPSACommand
{
    class HPOSCheckCommand : ICommand
    {
        public int Execute(string parameter)
        {
            if (SecurityUtils.IsPowerUserAccount() && (!SecurityUtils.IsUserAdministrator()))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Current user account is Power User. Return error code 21.");
                }
                return 21;
            }
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.ResourcesPath, @"HPOSCheck\HPOSCheck.exe"),
                parameter);
        }
    }
}
