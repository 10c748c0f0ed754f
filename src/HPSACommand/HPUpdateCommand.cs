/*
 * Starts the update tool from its folder under ResourcesPath with the parameter and returns the
 * RunProcess result. A power-user account gets code 21 instead, and nothing is started.
 */
using System.IO;

namespace HPSACommand
{
    class HPUpdateCommand : ICommand
    {
        public int Execute(string parameter)
        {
            if (SecurityUtils.IsPowerUserAccount())
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("HPUpdateCommand - Execute() - Current user account is Power User. Return error code 21.");
                }
                return 21;
            }

            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.ResourcesPath, @"HPUpdate\HPUpdate.exe"),
                parameter);
        }
    }
}
