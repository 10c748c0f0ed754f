/*
 * Starts the audio check tool under ResourcesPath with the parameter and returns its RunProcess
 * result. A power-user account gets code 21 instead, logged when debug is on.
 */
using System.IO;

namespace HPSACommand
{
    class HPAudioCheckCommand : ICommand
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
                Path.Combine(PathUtil.ResourcesPath, @"HPAudioCheck\HPAudioCheck.exe"),
                parameter);
        }
    }
}
