/*
 * Stops the processes in the HPX Support folder, then removes that folder's contents and the
 * DeviceUpdate registry tree. The removal is finished by a hidden batch file that keeps retrying
 * after this process ends. Errors are logged when debug is on, and Execute reports 0 in every
 * case.
 */
using System;
using System.IO;
using System.Management;
using System.Reflection;
using Microsoft.Win32;

namespace HPSACommand
{
    class UninstallHPxSupportCommand : ICommand
    {
        public int Execute(string parameter)
        {
            try
            {
                ProcessUtil.KillProcessesInHPxFolder();
                RemoveHPxFiles();
                try
                {
                    // DeleteSubKeyTree is told to throw on a missing key, so any failure in the
                    // 64-bit view falls back to the 32-bit view. If that fails too, the outer
                    // catch only logs it.
                    var hklm64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

                    hklm64.DeleteSubKeyTree(@"SOFTWARE\IXVEVO\DeviceUpdate", true);
                }
                catch
                {
                    var hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                    hklm32.DeleteSubKeyTree(@"SOFTWARE\IXVEVO\DeviceUpdate", true);
                }
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("UninstallHPxSupportCommand:: Error: " + exp.Message);
                }
            }
            return 0;
        }

        /// <summary>
        /// Deletes each subfolder and file on its own, so one locked item doesn't stop the rest. It
        /// always returns 0 once the batch has been started.
        /// </summary>
        private static int RemoveHPxFiles()
        {
            try
            {
                // Lowercased so the path comparisons made later ignore case.
                var hpxFolder = Path.Combine(PathUtil.ProgramFilesPath, @"IXVEVO\HPX Support").ToLowerInvariant();
                foreach (var folder in Directory.GetDirectories(hpxFolder))
                {
                    try
                    {
                        Directory.Delete(folder, true);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Program::RemoveHPxFiles: remove folder: " + folder);
                        }
                    }
                    catch (Exception exp)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Program::RemoveHPxFiles: remove folder: Error: " + exp.Message);
                        }
                    }
                }
                foreach (var file in Directory.GetFiles(hpxFolder))
                {
                    try
                    {
                        // don't delete itself
                        if (file.ToLowerInvariant() != Assembly.GetExecutingAssembly().Location.ToLowerInvariant())
                        {
                            File.Delete(file);
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Program::RemoveHPxFiles: remove file: " + file);
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Program::RemoveHPxFiles: remove file: Error: " + exp.Message);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Program::RemoveHPxFiles: Error: " + exp.Message);
                }
            }

            // One ping with a 1000 ms timeout gives each retry a pause of up to a second.
            var ping = "ping 1.1.1.1 -n 1 -w 1000\r\n";

            var batchFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            if (File.Exists(batchFile)) // this won't happen
            {
                try
                {
                    File.Delete(batchFile);
                }
                catch (Exception exp)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Program::RemoveUninstaller:: Error: " + exp.Message);
                    }
                }
            }
            // GetRandomFileName gives a name such as "abcdefgh.xyz", so the batch becomes
            // "abcdefgh.xyz.bat" in the temp folder.
            batchFile = batchFile + ".bat";

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("batchFile: " + batchFile);
            }

            // %1 is the quoted uninstaller path and %2 the quoted folder. While either still
            // exists, the batch deletes it and loops, for at most 60 rounds; when both are gone,
            // it deletes itself through %0.
            var batchContent = "@echo off\r\n";
            batchContent += "set /a waitCount=0\r\n";
            batchContent += "Echo del %1\r\n";
            batchContent += ":Reattempt\r\n";
            batchContent += "set /a waitCount+=1\r\n";
            batchContent += "if %waitCount% gtr 60 goto :eof\r\n";
            batchContent += ping;
            batchContent += "If EXIST %1 (\r\n";
            batchContent += "del /q /s %1\r\n";
            batchContent += "GOTO Reattempt\r\n";
            batchContent += ")\r\n";
            batchContent += "If EXIST %2 (\r\n";
            batchContent += "rmdir %2 /S /Q\r\n";
            batchContent += "GOTO Reattempt\r\n";
            batchContent += ")\r\n";
            batchContent += "del %0\r\n";

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("batch file content: " + batchContent);
            }
            File.WriteAllText(batchFile, batchContent);

            var uninstaller = Path.Combine(
                    PathUtil.ProgramFilesPath, @"IXVEVO\HPX Support\Resources") + @"\HPSAAppLauncher.exe";

            var folderToBeRemoved = Path.Combine(
                    PathUtil.ProgramFilesPath, @"IXVEVO\HPX Support");

            uninstaller = "\"" + uninstaller + "\"";
            folderToBeRemoved = "\"" + folderToBeRemoved + "\""; // quoted for the space

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("batch start args: " + uninstaller);
            }

            // Runs hidden with the temp folder as working directory, so the batch's current
            // directory isn't inside the folder it removes.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = batchFile,
                Arguments = uninstaller + " " + folderToBeRemoved,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                WorkingDirectory = Path.GetTempPath()
            });

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("started batch file.");
            }
            return 0;
        }
    }
}
