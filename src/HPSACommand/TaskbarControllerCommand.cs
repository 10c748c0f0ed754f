/*
 * Runs TaskbarController.exe from PathUtil.SupportFrameworkPath with the caller's parameter and
 * returns the RunProcess result.
 */
using System.IO;

namespace HPSACommand
{
    class TaskbarControllerCommand : ICommand
    {
        public int Execute(string parameter)
        {
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.SupportFrameworkPath, @"TaskbarController.exe"),
                parameter);
        }
    }
}
