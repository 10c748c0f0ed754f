/*
 * Starts FusionRestarter.exe under PathUtil.HPSAUwpResourcesPath with the parameter and returns
 * the RunProcess result.
 */
using System.IO;

namespace HPSACommand
{
    class FusionRestarterCommand : ICommand
    {
        public int Execute(string parameter)
        {
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.HPSAUwpResourcesPath, "FusionRestarter.exe"),
                parameter);
        }
    }
}
