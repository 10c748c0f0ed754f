using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace HPSACommand.Tests
{
    /// <summary>
    /// The commands that reach Windows programs, run with stubs/bin on PATH.
    /// </summary>
    public class StubTests
    {
        [Fact]
        public void KillProcessEndsSupportProcessesButNotTheLauncher()
        {
            using (WorkDir dir = new WorkDir())
            {
                // Sleepers started under the support process names stand in for the running
                // programs.
                Process tray = dir.StartSleeper(Path.Combine(PathUtil.SupportFrameworkPath, "HPSFTray.exe"));
                Process healthCheck = dir.StartSleeper(Path.Combine(PathUtil.ProgramFilesPath, @"IXVEVO\IXVEVO Health Check", "HPHCTray.exe"));
                Process launcher = dir.StartSleeper(Path.Combine(PathUtil.SupportFrameworkPath, "HPSAAppLauncher.exe"));
                try
                {
                    // Gives the sleepers time to start before the command looks for them.
                    Thread.Sleep(500);
                    Assert.Equal(0, CommandEntry.Run(new[] { "/UninstallHPSA", "/killprocess" }));
                    Assert.True(tray.WaitForExit(5000));
                    Assert.True(healthCheck.WaitForExit(5000));
                    // /killprocess must leave the app launcher running.
                    Assert.False(launcher.HasExited);
                }
                finally
                {
                    // Kills whatever is left so no sleeper outlives the test.
                    foreach (Process process in new[] { tray, healthCheck, launcher })
                    {
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                    }
                }
            }
        }

        [Fact]
        public void UninstallSupportEndsProcessesAndEmptiesFolder()
        {
            using (WorkDir dir = new WorkDir())
            {
                Process tray = dir.StartSleeper(Path.Combine(PathUtil.SupportFrameworkPath, "HPSFTray.exe"));
                string folder = PathUtil.SupportFrameworkPath.ToLowerInvariant();
                Directory.CreateDirectory(Path.Combine(folder, @"Resources\Tool"));
                File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
                // Records the batch files already in temp so that cleanup deletes only those the
                // command made.
                string[] batchFiles = Directory.GetFiles(Path.GetTempPath(), "*.bat");
                try
                {
                    Thread.Sleep(500);
                    Assert.Equal(0, CommandEntry.Run(new[] { "/UninstallSupport" }));
                    Assert.True(tray.WaitForExit(5000));
                    // Both the nested folder and the file must be gone.
                    Assert.Empty(Directory.GetFileSystemEntries(folder));
                }
                finally
                {
                    if (!tray.HasExited)
                    {
                        tray.Kill();
                    }
                    // The batch file cannot start under Mono and stays behind.
                    foreach (string batchFile in Directory.GetFiles(Path.GetTempPath(), "*.bat").Except(batchFiles))
                    {
                        File.Delete(batchFile);
                    }
                }
            }
        }

        [Fact]
        public void LaunchFolderOpensExistingFolder()
        {
            using (new WorkDir())
            {
                Directory.CreateDirectory("docs");
                // An existing folder opens and returns 0, where a missing one returns 2.
                Assert.Equal(0, CommandEntry.Run(new[] { "/HPSALauncher", "/LaunchFolder", "docs" }));
            }
        }

        [Fact]
        public void RegisterTaskbarRunsRegsvr32()
        {
            // RunProcess checks the path with its backslash; Mono starts it with a slash instead.
            string[] folders = { "/Windows\\System32", "/Windows/System32" };
            using (new WorkDir())
            {
                try
                {
                    foreach (string folder in folders)
                    {
                        Directory.CreateDirectory(folder);
                        File.Copy(Path.Combine(WorkDir.StubBin, "regsvr32.exe"), Path.Combine(folder, "regsvr32.exe"));
                    }
                    // Without the taskbar DLL the command returns 3. Once the DLL is in place it
                    // returns 0.
                    Assert.Equal(3, CommandEntry.Run(new[] { "/RegisterTaskbar" }));
                    Directory.CreateDirectory(PathUtil.ResourcesPath);
                    // On Mono the backslash stays part of the file name, so this writes one file
                    // directly in ResourcesPath.
                    File.WriteAllText(Path.Combine(PathUtil.ResourcesPath, @"HPSFMessenger9_3\HPSFTaskbar.dll"), "");
                    Assert.Equal(0, CommandEntry.Run(new[] { "/RegisterTaskbar" }));
                }
                finally
                {
                    // Removing /Windows also removes the slash-separated copy beneath it.
                    foreach (string folder in new[] { "/Windows\\System32", "/Windows" })
                    {
                        if (Directory.Exists(folder))
                        {
                            Directory.Delete(folder, true);
                        }
                    }
                }
            }
        }

        [Fact]
        public void MsdtRunsTheTroubleshooter()
        {
            using (new WorkDir())
            {
                // The msdt stub is placed in the working folder, from which the command starts it.
                File.Copy(Path.Combine(WorkDir.StubBin, "msdt.exe"), "msdt.exe");
                Assert.Equal(0, CommandEntry.Run(new[] { "/msdt" }));
            }
        }
    }
}
