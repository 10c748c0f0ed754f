using System.Diagnostics;
using System.IO;
using Xunit;

namespace HPSACommand.Tests
{
    public class ProcessUtilTests
    {
        [Fact]
        public void RunProcessRulesOnThirdPartyScript()
        {
            using (WorkDir dir = new WorkDir())
            {
                string marker = Path.Combine(dir.Root, "ran");
                string tool = dir.Script("tool.exe", "touch \"" + marker + "\"\nexit 7");
                // A shell operator in the arguments is refused with 102 before anything starts.
                Assert.Equal(102, ProcessUtil.RunProcess(tool, "a & b", isThirdParty: true));
                string shortPath = dir.Script(@"PROGRA~1\tool.exe", "touch \"" + marker + "\"");
                // A short-name path segment such as PROGRA~1 is refused with 11. The absent marker
                // shows neither call ran the script.
                Assert.Equal(11, ProcessUtil.RunProcess(shortPath, "", isThirdParty: true));
                Assert.False(File.Exists(marker));

                WorkDir.Run("ln", "-s tool.exe link.exe");
                // Started through a symbolic link, the tool must not run, and the link must be
                // gone afterwards.
                ProcessUtil.RunProcess("link.exe", "", isThirdParty: true);
                Assert.False(File.Exists("link.exe"));
                Assert.False(File.Exists(marker));

                // A quoted argument with a space is accepted, and the script's own exit code 7
                // comes back unchanged.
                Assert.Equal(7, ProcessUtil.RunProcess(tool, "\"a b\"", isThirdParty: true));
                Assert.True(File.Exists(marker));
            }
        }

        [Fact]
        public void RunProcessTimeouts()
        {
            using (WorkDir dir = new WorkDir())
            {
                string pidFile = Path.Combine(dir.Root, "pid");
                string sleeper = dir.Script("sleeper.exe", "echo $$ > \"" + pidFile + "\"\nexec sleep 30");
                try
                {
                    // A 300 ms timeout against a 30 s sleep returns 15. The sleeper is then killed
                    // by its recorded pid.
                    Assert.Equal(15, ProcessUtil.RunProcess(sleeper, "", timeout: 300, isThirdParty: true));
                    WorkDir.Kill(pidFile);

                    Stopwatch watch = Stopwatch.StartNew();
                    // A timeout of -1 returns 0 without waiting for the process. Finishing under 5
                    // s shows there was no wait.
                    Assert.Equal(0, ProcessUtil.RunProcess(sleeper, "", timeout: -1, isThirdParty: true));
                    Assert.True(watch.ElapsedMilliseconds < 5000);
                }
                finally
                {
                    // Gives the second sleeper time to write its pid before it is killed.
                    System.Threading.Thread.Sleep(200);
                    WorkDir.Kill(pidFile);
                }
            }
        }
    }
}
