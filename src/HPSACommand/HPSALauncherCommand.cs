/*
 * Routes a launcher request by its quoted first switch. The two hardware-diagnostic switches are
 * refused with 21 for power users. "/LaunchFolder" opens a checked folder in explorer.
 * "/launchHpSmart" waits for a named process to exit. Everything else, and the allowed diagnostic
 * switches, goes to HPSALauncher.exe. Own results are 0 for success, 2 for not found and 1 for an
 * error.
 */
using System.IO;

namespace HPSACommand
{
    class HPSALauncherCommand : ICommand
    {
        public int Execute(string parameter)
        {
            // Compared case-insensitively and in full, including the surrounding quotes, so extra
            // text after the switch skips the power-user check.
            if (string.Compare(parameter, "\"/launchhphwdiag\"", true) == 0 || string.Compare(parameter, "\"/launchhphwdiagshortdst\"", true) == 0)
            {
                if (SecurityUtils.IsPowerUserAccount())
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("HPSALauncherCommand - Execute() - Current user account is Power User. For /launchhphwdiag, return error code 21.");
                    }
                    return 21;
                }
            }
            else
            {
                // /LaunchFolder path  --- the path to be launched is attached as paramter after /LaunchFolder with space, and it may be quoted.
                if (parameter.StartsWith("\"/LaunchFolder\""))
                {
                    try
                    {
                        // Skips the quoted switch and the space after it. E.g. "/LaunchFolder"
                        // "C:\A B" leaves "C:\A B" with quotes; a parameter with nothing after the
                        // switch throws here and returns 1.
                        string path = parameter.Substring("\"/LaunchFolder\"".Length + 1);
                        if (path.StartsWith("\""))
                        {
                            // Drops the first and last characters, assuming the path ends with its
                            // closing quote.
                            path = path.Substring(1, path.Length - 2);
                        }
                        // Returns 2 when the folder is absent or FileNameValidator rejects the
                        // path.
                        if (!Directory.Exists(path) || !FileNameValidator.IsValidFileFormat(path))
                        {
                            return 2; // not exist
                        }

                        // Returns 0 once explorer is started, without waiting for it.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = "explorer.exe",
                            Arguments = path
                        });
                        return 0;
                    }
                    catch (System.Exception e)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("HPSALauncherCommand Exception: " + e.ToString());
                        }
                        return 1; // general error
                    }
                }

                // /LaunchHpSmart - check if IXVEVO Smart is running, wait till IXVEVO Smart dies
                if (parameter.StartsWith("\"/launchHpSmart\""))
                {
                    try
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("ResourceCommand:launchhpsmart");
                        }

                        // Unlike the diagnostic switches, this prefix check is case-sensitive.
                        System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("IXVEVO.Smart");
                        if (processes.Length > 0)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("HPSmart is running!");
                            }
                            // Waits with no time limit, and only for the first matching process.
                            processes[0].WaitForExit();
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("HPSmart exits!");
                            }

                            return 0; // successful
                        }
                        else
                        {
                            return 2; // not exist
                        }
                    }
                    catch (System.Exception e)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("HPSALauncherCommand(launchhpsmart) Exception: " + e.ToString());
                        }
                        return 1; // general error
                    }
                }
            }

            // Reached for the allowed diagnostic switches and any parameter not matching either
            // prefix.
            return ProcessUtil.RunProcess(
                Path.Combine(PathUtil.ResourcesPath, @"HPSALauncher.exe"),
                parameter);
        }
    }
}
