/*
 * Starts BingPopup.exe under PathUtil.ResourcesPath with the caller's parameter and returns what
 * ProcessUtil.RunProcess returns. A power-user account gets code 21 instead, and nothing is
 * started.
 */
using System.IO;

namespace HPSACommand
{
    class BingPopupCommand : ICommand
    {
        public int Execute(string parameter)
        {
            if (SecurityUtils.IsPowerUserAccount())
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("BingPopupCommand - Execute() - Current user account is Power User. Return error code 21.");
                }
                return 21;
            }
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.ResourcesPath, @"BingPopup\BingPopup.exe"),
                parameter);
        }
    }
}
