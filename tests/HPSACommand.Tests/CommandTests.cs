using System.IO;
using Xunit;

namespace HPSACommand.Tests
{
    public class CommandTests
    {
        [Fact]
        public void NoArgumentsAndUnknownSwitch()
        {
            using (new WorkDir())
            {
                // With no arguments Run returns 101, and a switch it does not recognise returns
                // 100.
                Assert.Equal(101, CommandEntry.Run(new string[0]));
                Assert.Equal(100, CommandEntry.Run(new[] { "/nope" }));
            }
        }

        [Fact]
        public void BundledToolMissingOrNotVendorSigned()
        {
            using (WorkDir dir = new WorkDir())
            {
                // Before the bundled tool exists the switch returns 13.
                Assert.Equal(13, CommandEntry.Run(new[] { "/HPAudioCheck" }));

                string marker = Path.Combine(dir.Root, "ran");
                // The script sits where the bundled tool is expected but has no vendor signature.
                // Run must refuse it with 10, and the absent marker shows it never started.
                dir.Script(Path.Combine(PathUtil.ResourcesPath, @"HPAudioCheck\HPAudioCheck.exe"), "touch \"" + marker + "\"");
                Assert.Equal(10, CommandEntry.Run(new[] { "/HPAudioCheck", "x" }));
                Assert.False(File.Exists(marker));
            }
        }

        [Fact]
        public void LaunchFolderAndLaunchHpSmartErrors()
        {
            using (new WorkDir())
            {
                // A folder that does not exist returns 2, and a missing folder argument returns 1.
                Assert.Equal(2, CommandEntry.Run(new[] { "/HPSALauncher", "/LaunchFolder", "missing" }));
                Assert.Equal(1, CommandEntry.Run(new[] { "/HPSALauncher", "/LaunchFolder" }));
                Assert.Equal(2, CommandEntry.Run(new[] { "/HPSALauncher", "/launchHpSmart" }));
            }
        }

        [Fact]
        public void DebugLogRecordsCommandAndExitCode()
        {
            using (new WorkDir())
            {
                Assert.Equal(100, WorkDir.RunLogged(new[] { "/nope", "a b" }, out string log));
                // The logged command line puts quotes back around an argument that holds a space.
                Assert.Contains("/nope \"a b\"", log);
                Assert.Contains("Exit code: 100", log);
            }
        }
    }
}
