/*
 * Runs HPCF.exe from ResourcesPath with the caller's parameter and returns what
 * ProcessUtil.RunProcess returns.
 */
using System.IO;

namespace HPSACommand
{
    /// <summary>
    /// Execute HPCF.exe.
    /// </summary>
    class HPCFCommand : ICommand
    {
        public int Execute(string parameter)
        {
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.ResourcesPath, @"HPCF.exe"),
                parameter);
        }
    }
}
