using System.IO;

namespace HPSACommand
{
    /// <summary>
    /// Starts the performance tune-up tool under ResourcesPath with the parameter and returns the
    /// RunProcess result. Code 21 is returned only when the account is a power user and not an
    /// administrator.
    /// </summary>
    class HPPerformanceTuneupCommand : ICommand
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
                Path.Combine(PathUtil.ResourcesPath, @"HPPerformanceTuneup\HPPerformanceTuneup.exe"),
                parameter);
        }
    }
}
