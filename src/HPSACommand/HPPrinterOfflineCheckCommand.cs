/*
 * Runs the printer offline check tool from its folder under ResourcesPath with the parameter and
 * returns the RunProcess result.
 */
using System.IO;

namespace HPSACommand
{
    class HPPrinterOfflineCheckCommand : ICommand
    {
        public int Execute(string parameter)
        {
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.ResourcesPath, @"HPPrinterOfflineCheck\HPPrinterOfflineCheck.exe"),
                parameter);
        }
    }
}
