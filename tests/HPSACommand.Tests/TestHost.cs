using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The tests change the working directory and the registry, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HPSACommand.Tests
{
    /// <summary>
    /// A temporary working directory that stands for the install folder; the previous working
    /// directory comes back on dispose.
    /// </summary>
    sealed class WorkDir : IDisposable
    {
        private readonly string _previous = Environment.CurrentDirectory;

        internal WorkDir()
        {
            Root = Path.Combine(Path.GetTempPath(), "hpsa-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.CurrentDirectory = Root;
        }

        /// <summary>
        /// Absolute path of the working directory.
        /// </summary>
        internal string Root { get; }

        /// <summary>
        /// Writes an executable shell script at a path relative to the working directory.
        /// </summary>
        internal string Script(string path, string body)
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Run("chmod", "+x \"" + Path.GetFullPath(path) + "\"");
            return path;
        }

        /// <summary>
        /// Runs a program to its end.
        /// </summary>
        internal static void Run(string fileName, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Starts a copy of /bin/sleep at a path relative to the working directory. Mono cannot
        /// start a path with a backslash, so a script without one execs it.
        /// </summary>
        internal Process StartSleeper(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy("/bin/sleep", path);
            string starter = Script(Guid.NewGuid().ToString("N") + ".sh", "exec '" + Path.GetFullPath(path) + "' 30");
            return Process.Start(new ProcessStartInfo(Path.GetFullPath(starter)) { UseShellExecute = false });
        }

        /// <summary>
        /// The repository's stubs/bin, found above the test assembly.
        /// </summary>
        internal static string StubBin
        {
            get
            {
                DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(folder.FullName, "stubs", "bin")))
                {
                    folder = folder.Parent;
                }
                return Path.Combine(folder.FullName, "stubs", "bin");
            }
        }

        /// <summary>
        /// Runs a command with the debug log on and gives what the run added to the log.
        /// </summary>
        internal static int RunLogged(string[] args, out string log)
        {
            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MellaDor\IXVEVO Support Framework\Debug", "HPSACommand.log");
            long start = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            RegistryValue debug = new RegistryValue(@"Software\MellaDor\HPSATest", "debug", "True");
            try
            {
                int exitCode = CommandEntry.Run(args);
                DebugLog.Flush();
                using (FileStream stream = File.OpenRead(logFile))
                {
                    stream.Seek(start, SeekOrigin.Begin);
                    log = new StreamReader(stream).ReadToEnd();
                }
                return exitCode;
            }
            finally
            {
                DebugLog.IsDebug = false;
                debug.Dispose();
            }
        }

        /// <summary>
        /// Ends the process whose id a script wrote to the file, if it still runs.
        /// </summary>
        internal static void Kill(string pidFile)
        {
            if (File.Exists(pidFile))
            {
                Run("kill", File.ReadAllText(pidFile).Trim());
            }
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _previous;
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Sets a value under HKLM and puts back what was there on dispose.
    /// </summary>
    sealed class RegistryValue : IDisposable
    {
        private readonly string _keyPath;
        private readonly string _name;
        private readonly object _previous;
        private readonly bool _created;

        internal RegistryValue(string keyPath, string name, object value)
        {
            _keyPath = keyPath;
            _name = name;
            using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                _created = existing == null;
                _previous = existing?.GetValue(name);
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// The key below HKLM\Software that holds CIPOptin.
        /// </summary>
        internal static string HpsfKey => @"Software\" + CommonUtil.Set64BitPath() + @"IXVEVO\HPActiveSupport\HPSF";

        public void Dispose()
        {
            if (_created)
            {
                Registry.LocalMachine.DeleteSubKeyTree(_keyPath, false);
                return;
            }
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_keyPath, true))
            {
                if (_previous == null)
                {
                    key.DeleteValue(_name, false);
                }
                else
                {
                    key.SetValue(_name, _previous);
                }
            }
        }
    }
}
