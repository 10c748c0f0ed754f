/*
 * Runs SolutionFinder.exe from its folder under ResourcesPath with the caller's parameter and
 * returns the RunProcess result.
 */
using System.IO;

namespace HPSACommand
{
    class SolutionFinderCommand : ICommand
    {
        public int Execute(string parameter)
        {
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.ResourcesPath, @"SolutionFinder\SolutionFinder.exe"),
                parameter);
        }
    }
}
