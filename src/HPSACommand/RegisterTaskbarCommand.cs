/*
 * Registers the taskbar DLL by running regsvr32 from PathUtil.SystemRoot and returns the
 * RunProcess result. A power-user account gets code 21 instead, and nothing is run.
 */
using System.IO;

namespace HPSACommand
{
    class RegisterTaskbarCommand : ICommand
    {
        public int Execute(string parameter)
        {
            if (SecurityUtils.IsPowerUserAccount())
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("RegisterTaskbarCommand - Execute() - Current user account is Power User. Return error code 21.");
                }
                return 21;
            }

            // Builds /s "<ResourcesPath>\HPSFMessenger9_3\HPSFTaskbar.dll"; /s keeps regsvr32
            // silent, and the quotes keep a path with spaces as one argument.
            string arg = @"/s " + @"""" + Path.Combine(PathUtil.ResourcesPath, @"HPSFMessenger9_3\HPSFTaskbar.dll") + @"""";

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("RegisterTaskbarCommand - Execute() - RegisterTaskbar para : " + arg);
            }

            return ProcessUtil.RunProcess(Path.Combine(PathUtil.SystemRoot, "regsvr32.exe"),
                arg,
                true,
                0,
                true,
                "",
                true);
        }
    }
}
