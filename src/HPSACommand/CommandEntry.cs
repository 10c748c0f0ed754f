/*
 * Dispatches one command-line invocation. The first argument picks a command class by exact,
 * case-sensitive match. The remaining arguments are joined into one string, each wrapped in double
 * quotes, and passed to that command's Execute, whose integer result becomes the exit code. Debug
 * logging is initialised before anything else so later steps can log. The raw argument array is
 * also kept in a static field for other code in the assembly. No arguments returns 101, and an
 * unrecognised flag returns 100.
 */
using System;
using System.IO;

namespace HPSACommand
{
    public static class CommandEntry
    {
        /// <summary>
        /// Holds the full argument array, flag included, from the last Run that got past the empty
        /// check. It stays null if Run was never called or returned early on an empty array.
        /// </summary>
        private static string[] _parameters;

        internal static string[] Parameters
        {
            get
            {
                return _parameters;
            }
        }

        public static int Run(String[] args)
        {
            int exitCode = 0;

            // Init is the first call, so every later IsDebug test and log call in this method
            // comes after it.
            DebugLog.Init("HPSACommand");

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage(args.Length.ToString(), DebugLog.IndentType.None);

            // This return comes before _parameters is assigned and before the cleanup at the end,
            // so neither happens for an empty array.
            if (args.Length == 0)
            {
                return 101;
            }

            _parameters = args;
            string commandFlag = args[0];
            string parameters = "";

            // Example: args {"/HPUpdate", "a b", "c"} gives parameters "\"a b\" \"c\"", so an
            // argument containing spaces stays one token. Quote characters inside an argument are
            // passed through unchanged.
            if (args.Length > 1)
            {
                for (int i = 1; i < args.Length; i++)
                {
                    // The empty-string test only identifies the first argument. Even an empty
                    // first argument becomes "\"\"", so later arguments still get a separating
                    // space.
                    if (parameters == "")
                    {
                        parameters = "\"" + args[i] + "\"";
                    }
                    else
                    {
                        parameters = parameters + " " + "\"" + args[i] + "\"";
                    }
                }
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage(commandFlag + " " + parameters, DebugLog.IndentType.None);

            // Flags are compared ordinally and case-sensitively, so "/hpupdate" falls to default.
            // Each matching case creates a new command object for this call only.
            switch (commandFlag)
            {
                case "/HPAudioCheck":
                    exitCode = new HPAudioCheckCommand().Execute(parameters);
                    break;
                case "/HPPerformanceTuneup":
                    exitCode = new HPPerformanceTuneupCommand().Execute(parameters);
                    break;
                case "/HPOSCheck":
                    exitCode = new HPOSCheckCommand().Execute(parameters);
                    break;
                case "/HPSALauncher":
                    exitCode = new HPSALauncherCommand().Execute(parameters);
                    break;
                case "/HPNetworkCheck":
                    exitCode = new HPNetworkCheckCommand().Execute(parameters);
                    break;
                case "/HPPrintSpooler":
                    exitCode = new HPPrintSpoolerCommand().Execute(parameters);
                    break;
                case "/HPPrinterOfflineCheck":
                    exitCode = new HPPrinterOfflineCheckCommand().Execute(parameters);
                    break;
                case "/HPUpdate":
                    exitCode = new HPUpdateCommand().Execute(parameters);
                    break;
                case "/SolutionFinder":
                    exitCode = new SolutionFinderCommand().Execute(parameters);
                    break;
                case "/HPWarrantyChecker":
                    exitCode = new HPWarrantyCheckerCommand().Execute(parameters);
                    break;
                case "/BingPopup":
                    exitCode = new BingPopupCommand().Execute(parameters);
                    break;
                case "/HPCF":
                    exitCode = new HPCFCommand().Execute(parameters);
                    break;
                case "/TaskbarController":
                    exitCode = new TaskbarControllerCommand().Execute(parameters);
                    break;
                case "/UninstallHPSA":
                    exitCode = new UninstallHPSACommand().Execute(parameters);
                    break;
                case "/PsDrLauncher":
                    exitCode = new PsDrLauncherCommand().Execute(parameters);
                    break;
                case "/WarrantyObjectChecker":
                    exitCode = new WarrantyObjectCheckerCommand().Execute(parameters);
                    break;
                case "/HPDIA":
                    exitCode = new HPDIACommand().Execute(parameters);
                    break;
                case "/HPWPD":
                    exitCode = new HPWPDCommand().Execute(parameters);
                    break;
                case "/HPDeviceCheck":
                    exitCode = new HPDeviceCheckCommand().Execute(parameters);
                    break;
                case "/FusionRestarter":
                    exitCode = new FusionRestarterCommand().Execute(parameters);
                    break;
                case "/RegisterTaskbar":
                    exitCode = new RegisterTaskbarCommand().Execute(parameters);
                    break;
                case "/PSDrMonitorService":
                    exitCode = new PSDrMonitorServiceCommand().Execute(parameters);
                    break;
                case "/msdt":
                    exitCode = new WindowsNetworkDiagCommand().Execute(parameters);
                    break;
                case "/HPPrinterLowInk":
                    exitCode = new HPPrinterLowInkCommand().Execute(parameters);
                    break;
                case "/OCChat":
                    exitCode = new OCChatCommand().Execute(parameters);
                    break;
                case "/UninstallSupport":
                    exitCode = new UninstallHPxSupportCommand().Execute(parameters);
                    break;
                default:
                    // 100 means an unrecognised flag and stays distinct from 101, which means no
                    // arguments at all.
                    exitCode = 100;
                    break;
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exit code: " + exitCode, DebugLog.IndentType.None);
            // After every dispatched command, including the unknown-flag case, this executable's
            // path (base directory plus the domain's friendly name) is passed to
            // DeleteSymbolicIfExist before the exit code is returned.
            SecurityUtils.DeleteSymbolicIfExist(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName));
            return exitCode;
        }
    }
}
