/*
 * Starts executables after a chain of file and argument checks. It returns the process exit code,
 * or a fixed code for the first check that failed. It also ends running processes whose executable
 * path lies under the product's install folders. Both kill routines list processes through WMI's
 * Win32_Process class and pass each matching image name to KillProcess, which runs taskkill.
 * Failures in the kill routines are caught and only logged, so callers get no result from them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;

namespace HPSACommand
{
    static class ProcessUtil
    {
        /// <summary>
        /// Run process.
        /// </summary>
        /// <param name="path">File path of the operation.</param>
        /// <param name="args">Parameters.</param>
        /// <param name="hideWindow">Windows Style.</param>
        /// <param name="timeout">Timeout</param>
        /// <param name="useShellExecute">Using shell execute.</param>
        /// <param name="workingDirectory">The working directory where this process start path.</param>
        /// <param name="isThirdParty"></param>
        /// <returns>Return the exit code of the related process.</returns>
        /// <returns>Return exit code 10 if the target is not signed by IXVEVO.</returns>
        /// <returns>Return exit code 11 if the process path was a short path.</returns>
        /// <returns>Return exit code 13 if the target file is not found.</returns>
        /// <returns>Return exit code 14 if an exception occurs when running process.</returns>
        /// <returns>Return exit code 15 if timeout happens when running process.</returns>
        /// <returns>Return exit code 20 if failed to delete the symbolic link or junction point when the target path is a symbolic link or junction point.</returns>
        /// <returns>Return exit code 102 if invalid command line arguments Detected.</returns>
        /// <remarks>
        /// https://docs.microsoft.com/en-us/windows/win32/api/processthreadsapi/ns-processthreadsapi-startupinfoa
        /// </remarks>
        internal static int RunProcess(string path, string args = "", bool hideWindow = false, int timeout = 0, bool useShellExecute = true, string workingDirectory = "", bool isThirdParty = false)
        {
            // The checks run in a fixed order, and the first failure decides the code. A missing
            // file gives 13 before the signature is checked, and the symbolic-link step runs only
            // after the path has passed every other check.
            if (!File.Exists(path))
            {
                return 13;
            }

            // isThirdParty skips only the signature check; the argument, path format and link
            // checks still apply.
            if (!isThirdParty && !Validation.VerifyHPSignature(path))
            { 
                return 10;
            }
            if (!FieldValidator.IsValidCommandLineArgs(args))
            {
                if(DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("InvalidCommandLineArgs:" + args);
                }
                return 102;
            }
            
            if (!FileNameValidator.IsValidFileFormat(path))
            {
                if(DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("InvalidFilePath:" + path);
                }
                return 11;
            }
            if (!SecurityUtils.DeleteSymbolicIfExist(path))
            {
                return 20;
            }

            try
            {
                ProcessStartInfo item = new ProcessStartInfo();
                item.FileName = path;
                item.Arguments = args;
                item.UseShellExecute = useShellExecute;

                if (!string.IsNullOrEmpty(workingDirectory))
                {
                    item.WorkingDirectory = workingDirectory;
                }

                // CreateNoWindow has no effect when UseShellExecute is true. In that case the
                // Hidden window style is what hides the window.
                if (hideWindow)
                {
                    item.CreateNoWindow = true;
                    item.WindowStyle = ProcessWindowStyle.Hidden;
                }

                using Process proc = Process.Start(item);

                // A timeout of 0 waits without limit and returns the exit code. A positive timeout
                // waits that many milliseconds and returns 15 if the process is still running,
                // leaving it running. A negative timeout returns 0 as soon as the process starts,
                // as OCChatCommand does with -1.
                if (timeout == 0)
                {
                    proc.WaitForExit();
                    return proc.ExitCode;
                }
                else if (timeout > 0)
                {
                    return proc.WaitForExit(timeout) ? proc.ExitCode : 15;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception exc)
            {
                // Any exception from building, starting or waiting on the process is logged in
                // full and mapped to 14.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(exc.ToString());
                }
                return 14;
            }
        }

        internal static void KillProcessesInHPSFFolder()
        {
            try
            {
                // Each folder is lower-cased and given a trailing separator. This lets "...\HPX
                // Support\" match its own files while a sibling such as "...\HPX Support2\" does
                // not match.
                string strHPSFDir = PathUtil.SupportFrameworkPath.ToLowerInvariant() + Path.DirectorySeparatorChar;
                string strHealthCheckDir = Path.Combine(PathUtil.ProgramFilesPath, @"IXVEVO\IXVEVO Health Check").ToLowerInvariant() + Path.DirectorySeparatorChar;
                string strCustomerFeedbackDir = Path.Combine(PathUtil.ProgramFilesPath, @"IXVEVO\IXVEVO Customer Feedback").ToLowerInvariant() + Path.DirectorySeparatorChar;
                string[] propertyNames = new string[] { "Name", "ExecutablePath" };
                // Only Name and ExecutablePath are requested. ExecutablePath can be null for
                // processes whose path cannot be read, and the check below skips those.
                ManagementObjectSearcher mosProcess = new ManagementObjectSearcher(new SelectQuery(@"Win32_Process", "", propertyNames));
                foreach (ManagementObject mo in mosProcess.Get())
                {
                    string strResourcePath = (string)mo["ExecutablePath"];
                    if (!string.IsNullOrEmpty(strResourcePath))
                    {
                        // Matches are by lower-case substring, so any path that contains one of
                        // these folders and a separator matches, including their subfolders.
                        if (strResourcePath.ToLowerInvariant().Contains(strHPSFDir) ||
                            strResourcePath.ToLowerInvariant().Contains(strHealthCheckDir) ||
                            strResourcePath.ToLowerInvariant().Contains(strCustomerFeedbackDir))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("UninstallHPSACommand - KillProcessesInHPSFFolder() - Running resource: " + strResourcePath);
                            }
                            string strAppName = (string)mo["Name"];
                            // HPSAAppLauncher.exe is never killed here; its name is matched
                            // ignoring case.
                            if (string.Compare(strAppName, "HPSAAppLauncher.exe", true) != 0)
                            {
                                // Killing by image name ends every process with that name, not
                                // only the one found under the folder, and a name found twice is
                                // passed to taskkill twice.
                                KillProcess(strAppName);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("UninstallHPSACommand - KillProcessesInHPSFFolder() - Exception: " + exc.Message);
                }
            }
        }
        /// <summary>
        /// Matches the same folder as SupportFrameworkPath, but without the Health Check and
        /// Customer Feedback folders.
        /// </summary>
        internal static void KillProcessesInHPxFolder()
        {
            try
            {
                string strHPxDir = Path.Combine(PathUtil.ProgramFilesPath, @"IXVEVO\HPX Support").ToLowerInvariant() + Path.DirectorySeparatorChar;
                string[] propertyNames = new string[] { "Name", "ExecutablePath" };
                ManagementObjectSearcher mosProcess = new ManagementObjectSearcher(new SelectQuery(@"Win32_Process", "", propertyNames));
                foreach (ManagementObject mo in mosProcess.Get())
                {
                    string strResourcePath = (string)mo["ExecutablePath"];
                    if (!string.IsNullOrEmpty(strResourcePath))
                    {
                        if (strResourcePath.ToLowerInvariant().Contains(strHPxDir))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("UninstallHPSACommand - KillProcessesInHPSFFolder() - Running resource: " + strResourcePath);
                            }
                            string strAppName = (string)mo["Name"];
                            if (string.Compare(strAppName, "HPSAAppLauncher.exe", true) != 0)
                            {
                                KillProcess(strAppName);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("UninstallHPSACommand - KillProcessesInHPSFFolder() - Exception: " + exc.Message);
                }
            }
        }

        internal static void KillProcess(string ProcessName)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("UninstallHPSACommand - KillProcess(" + ProcessName + ") - Entry");
                }
                using Process proc = new Process();
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = "taskkill.exe";
                // /IM selects processes by image name and /F forces termination. The quotes keep a
                // name that contains spaces as one argument.
                info.Arguments = "/IM \"" + ProcessName + "\" /F";
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.CreateNoWindow = true;
                proc.StartInfo = info;
                proc.Start();
                // Waiting lets each taskkill finish before the caller moves on; its exit code is
                // not checked.
                proc.WaitForExit();
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("UninstallHPSACommand - KillProcess(" + ProcessName + ") - End");
                }
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("UninstallHPSACommand - KillProcess(" + ProcessName + ") - Exception: " + exc.Message);
                }
            }
        }
    }
}
