using System.IO;

namespace HPSACommand
{
    class HPPrinterLowInkCommand : ICommand
    {
        /// <summary>
        /// Execute command
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>
        /// If the HPPrinterLowInk.exe exited because of running in the standard user account of security issues, return 21.
        /// Otherwise according to HPPrinterLowInk.exe's exit code, if target file not exist, return 13.
        /// </returns>
        public int Execute(string parameter)
        {
            // The Power User check comes before the file-existence check, so such accounts get 21
            // even when the tool is missing.
            if (SecurityUtils.IsPowerUserAccount())
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Current user account is Power User. Return error code 21.");
                }
                return 21;
            }
            string strPath = Path.Combine(PathUtil.ResourcesPath, @"HPPrinterLowInk\HPPrinterLowInk.exe");
            // Waits for the tool to exit and returns its exit code.
            return ProcessUtil.RunProcess(strPath, parameter, false, 0, true, "", false);
        }
    }
}
