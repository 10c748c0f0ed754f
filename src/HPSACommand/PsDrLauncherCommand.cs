/*
 * Runs PsDrLauncher.exe with the parameter unless the command line asks for the monitor service.
 * In that case PSDrMonitorServiceCommand handles the third command-line entry, and the parameter
 * is ignored.
 */
using System.IO;

namespace HPSACommand
{
    class PsDrLauncherCommand : ICommand
    {
        public int Execute(string parameter)
        {
            // Needs at least three entries; the second is compared case-insensitively.
            if ((CommandEntry.Parameters.Length > 2) && (string.Compare(CommandEntry.Parameters[1], "/PSDrMonitorService", true) == 0))
            {
                return new PSDrMonitorServiceCommand().Execute(CommandEntry.Parameters[2]);
            }
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.ResourcesPath, @"PsDrLauncher.exe"),
                parameter);
        }
    }
}
