/*
 * Runs WarrantyObjectChecker.exe from HPSAUwpResourcesPath with the caller's parameter and returns
 * the RunProcess result.
 */
using System.IO;

namespace HPSACommand
{
    class WarrantyObjectCheckerCommand : ICommand
    {
        public int Execute(string parameter)
        {
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.HPSAUwpResourcesPath, @"WarrantyObjectChecker.exe"),
                parameter);
        }
    }
}
