/*
 * Keeps a static, process-wide debug log that a "debug" value in a registry key switches on, and
 * writes it as text lines to a file. Init must run first: it picks the key path and log folder,
 * reads the flag, and creates the message queue through InitializeLog. Logging calls only add
 * lines to the queue under MessageLock. Each change to the queue starts a thread running Flush,
 * which drains the queue into the file while FlushEntered keeps a second flush out. Errors inside
 * the logger are swallowed or appended to DebugLogException.txt next to the log.
 */
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Security.Cryptography;

namespace HPSACommand
{
    /// <summary>
    /// Log to a file for debug purpose.
    /// </summary>
    public class DebugLog
    {
        /// <summary>
        /// Put in the header line that InitializeLog writes at the start of each logging session.
        /// </summary>
        private static readonly string version = "2.8";
        private static bool m_IsDebug = false;
        /// <summary>
        /// Flush sets this true when it finds no log file and so creates one; this class never
        /// clears it, so callers reset it through the property.
        /// </summary>
        private static bool m_IsNewLogFileCreated = false;
        private static string m_LogFolder = string.Empty;
        /// <summary>
        /// Indentation width in spaces, moved in steps of two by LogDebugMessage and never below
        /// zero; m_IndentStr holds the matching run of spaces.
        /// </summary>
        private static int m_IndentCount = 0;
        private static string m_IndentStr = string.Empty;
        private static volatile bool m_FlushEntered = false;
        /// <summary>
        /// Guards m_Messages: held by the logging calls while adding and by Flush for the whole
        /// file write.
        /// </summary>
        private static object MessageLock = new object();
        private static object FlushEnterLock = new object();
        /// <summary>
        /// Opened by Init, writable when allowed and read-only otherwise; it stays null when the
        /// key is missing, and then the IsDebug setter persists nothing.
        /// </summary>
        private static RegistryKey m_DebugFlagRegkey = null;
        private static string m_DebugFlagRegKeyPath = string.Empty;
        private static string PIDPrefix = string.Empty;

        private static string m_logFileFullName;
        /// <summary>
        /// Lines waiting to be written; InitializeLog creates it only while debugging is on, so it
        /// is null until then.
        /// </summary>
        private static ObservableCollection<string> m_Messages;

        public static string DebugFlagRegKeyPath
        {
            get { return m_DebugFlagRegKeyPath; }
            set { m_DebugFlagRegKeyPath = value; }
        }

        public static string LogFolder
        {
            get { return m_LogFolder; }
            set { m_LogFolder = value; }
        }

        public static string LogFile
        {
            get { return m_logFileFullName; }
        }

        public static bool IsNewLogFileCreated
        {
            get { return m_IsNewLogFileCreated; }
            set { m_IsNewLogFileCreated = value; }
        }

        public static bool IsDebug
        {
            get
            {
                return m_IsDebug;
            }
            // Also writes the flag back as "True"/"False" and restarts the log session; without an
            // open key only the in-memory flag changes, and registry errors are ignored.
            set
            {
                m_IsDebug = value;
                if (m_DebugFlagRegkey != null)
                {
                    try
                    {
                        m_DebugFlagRegkey.SetValue("debug", m_IsDebug.ToString());
                        m_DebugFlagRegkey.Flush();
                        InitializeLog();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Every read and write takes FlushEnterLock, so flush threads see each other's latest
        /// value.
        /// </summary>
        private static bool FlushEntered
        {
            get
            {
                lock (DebugLog.FlushEnterLock)
                {
                    return m_FlushEntered;
                }
            }
            set
            {
                lock (DebugLog.FlushEnterLock)
                {
                    m_FlushEntered = value;
                }
            }
        }

        /// <summary>
        /// Queues the text as given, with no timestamp or indentation and without checking IsDebug;
        /// if the add throws, for instance before the queue exists, the exception goes to the side
        /// file.
        /// </summary>
        public static void AppendSpeicalLineInLog(string str)
        {
            try
            {
                lock (MessageLock)
                {
                    m_Messages.Add(str);
                }
            }
            catch (Exception exp1)
            {
                try
                {
                    recordDebuglogExceptions("AppendSpeicalLineInLog", exp1);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Writes beside the log, each entry ending in a line break.
        /// </summary>
        private static void recordDebuglogExceptions(string context, Exception exp)
        {
            // Callers wrap this in their own try, because the append throws when the folder is
            // missing.
            File.AppendAllText(Path.Combine(m_LogFolder, "DebugLogException.txt"),
                DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + " in " + context + ": " + exp.ToString() + "; m_LogFolder=" + m_LogFolder + Environment.NewLine);
        }

        /// <summary>
        /// Inserts the text before the last line still queued, e.g. [A, B] becomes [A, text, B].
        /// Once a flush has drained the queue, the text is appended with a note instead.
        /// </summary>
        public static void AppendSpeicalPreLineInLog(string str)
        {
            try
            {
                lock (MessageLock)
                {
                    if (m_Messages.Count >= 1)
                    {
                        m_Messages.Insert(m_Messages.Count - 1, str);
                    }
                    else
                    {
                        m_Messages.Add(str + " (Failed to Append to the previous line)");
                    }
                }
            }
            catch (Exception exp1)
            {
                try
                {
                    recordDebuglogExceptions("AppendSpeicalPreLineInLog", exp1);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Initialize the debug.
        /// </summary>
        /// <param name="logFileName"></param>
        /// <param name="clearLog"></param>
        public static void Init(string logFileName, bool clearLog)
        {
            Init(string.Empty, string.Empty, logFileName, clearLog);
        }

        /// <summary>
        /// Initialize the debug log (clearLog == false) by default
        /// </summary>
        /// <param name="logFileName"></param>
        public static void Init(string logFileName)
        {
            Init(string.Empty, string.Empty, logFileName, false);
        }

        public enum IndentType
        {
            None,
            Indent,
            Outdent,
        }

        /// <summary>
        /// Logs a banner such as "===== Begin: [Entry assembly: A]; [Executing assembly: B, Ver V]
        /// ====="; the End banner gets a trailing line break, leaving a blank line after it.
        /// </summary>
        public static void LogWithProductInfo(string entryAssemblyName, string executingAssemblyName, string productVersion, bool isBegin = true)
        {
            string beginOrEnd = isBegin ? "Begin" : "End";
            string extraIndent = isBegin ? "" : "\r\n";
            LogDebugMessage("===== " + beginOrEnd + ": [Entry assembly: " + entryAssemblyName + "]; [Executing assembly: " + executingAssemblyName + ", Ver " + productVersion + "] =====" + extraIndent, DebugLog.IndentType.None);
        }

        public static void Init(string debugFlagRegKeyPath, string logFolder, string logFileName, bool clearLog)
        {
            if (m_DebugFlagRegKeyPath == string.Empty)
            {
                // The presence of the 32-bit notepad under the system drive decides whether the
                // key is looked up under the 32-bit registry view.
                // The separator keeps GetPathRoot from throwing where SystemDirectory is empty (Mono).
                m_DebugFlagRegKeyPath = @"Software\" + (File.Exists(Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar) + @"windows\syswow64\notepad.exe") ? @"Wow6432Node\" : string.Empty) + @"MellaDor\HPSATest";
            }
            // The static values replace the arguments, so a caller picks another key or folder by
            // setting DebugFlagRegKeyPath or LogFolder before Init.
            debugFlagRegKeyPath = m_DebugFlagRegKeyPath;

            if (m_LogFolder == string.Empty)
            {
                m_LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"MellaDor\IXVEVO Support Framework\Debug");
            }
            logFolder = m_LogFolder;

            try
            {
                // Opening for writing throws without rights, so it falls back to read-only; a
                // missing key leaves m_DebugFlagRegkey null.
                m_DebugFlagRegkey = Registry.LocalMachine.OpenSubKey(debugFlagRegKeyPath, true);
            }
            catch (Exception) // if system is not admin
            {
                try
                {
                    m_DebugFlagRegkey = Registry.LocalMachine.OpenSubKey(debugFlagRegKeyPath, false);
                }
                catch (Exception) { }
            }

            if (m_DebugFlagRegkey != null)
            {
                // A missing "debug" value reads as "False"; with no key the flag keeps its
                // previous value, false at startup.
                m_IsDebug = Convert.ToBoolean(m_DebugFlagRegkey.GetValue("debug", "False"));
            }

            m_logFileFullName = Path.Combine(logFolder, logFileName + ".log");

            // If the folder can't be created, Init stops here, before the queue exists.
            if (m_IsDebug)
            {
                try
                {
                    if (!Directory.Exists(logFolder))
                    {
                        Directory.CreateDirectory(logFolder);
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }

            // A failed delete is ignored, and the old file is then appended to.
            if (clearLog && File.Exists(m_logFileFullName))
            {
                try
                {
                    File.Delete(m_logFileFullName);
                }
                catch (Exception)
                {
                }
            }

            InitializeLog();
        }

        /// <summary>
        /// Only while debugging: creates a fresh queue with its flush handler, flushes at once so a
        /// missing file gets created, then queues the version header, whose add starts a background
        /// flush.
        /// </summary>
        private static void InitializeLog()
        {
            if (m_IsDebug)
            {
                m_Messages = new ObservableCollection<string>();
                m_Messages.CollectionChanged += new NotifyCollectionChangedEventHandler(_messages_CollectionChanged);
                LogDebugMessage(null, DebugLog.IndentType.None);
                FlushNoWait();
                LogDebugMessage("============ DebugLog version: " + version + " ============", DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Raised for every add, insert and removal, including the removals Flush makes while
        /// draining; those extra threads find a flush running and return.
        /// </summary>
        static void _messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            new Thread(new ThreadStart(FlushNoWait)).Start();
        }

        static void FlushNoWait()
        {
            Flush(false);
        }

        /// <summary>
        /// With waitForFlush it polls every 5 ms, up to 5000 ms in all, for a running flush to end,
        /// and returns without writing if the flush is still running; without it, it returns at
        /// once. The drain is tried up to 15 times, 5 ms apart, and only the last failure is
        /// recorded.
        /// </summary>
        public static void Flush(bool waitForFlush = true)
        {
            if (m_IsDebug)
            {
                if (FlushEntered)
                {
                    long threadSleptInMs = 0;
                    if (waitForFlush)
                    {
                        while (FlushEntered)
                        {
                            Thread.Sleep(5);
                            threadSleptInMs += 5;
                            if (threadSleptInMs >= 5000)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                if (FlushEntered)
                {
                    return;
                }

                FlushEntered = true;

                bool hasExceptionOccurred = false;
                for (int attempt = 0; attempt < 15; attempt++)
                {
                    try
                    {
                        lock (MessageLock)
                        {
                            // Checked before the writer opens in append mode, because opening
                            // creates a missing file.
                            m_IsNewLogFileCreated |= !File.Exists(m_logFileFullName);
                            using (StreamWriter output = new StreamWriter(m_logFileFullName, true))
                            {
                                int leftCnt = m_Messages.Count;
                                // Lines are taken from the front one at a time, so they reach the
                                // file in queued order.
                                while (leftCnt > 0)
                                {
                                    string curLog = m_Messages[0];
                                    m_Messages.RemoveAt(0);
                                    output.WriteLine(curLog);
                                    leftCnt = m_Messages.Count;
                                }
                                output.Flush();
                                output.Close();
                            }
                        }
                    }
                    catch (Exception exp1)
                    {
                        try
                        {
                            hasExceptionOccurred = true;
                            Thread.Sleep(5);
                            if (attempt == 14)
                            {
                                recordDebuglogExceptions("Flush", exp1);
                            }
                        }
                        catch (Exception) { }
                    }
                    if (!hasExceptionOccurred)
                    {
                        break;
                    }
                }
                FlushEntered = false;
                // A message queued after the drain but before the flag was cleared found the flush
                // busy, so it is written here.
                if (!hasExceptionOccurred && m_Messages.Count > 0)
                {
                    FlushNoWait();
                }
            }
        }

        /// <summary>
        /// Save the debug log message in m_Message of the DebugLog class.
        /// The debug message is written to the log file by a background flush.
        /// </summary>
        /// <param name="logMessage"></param>
        /// <param name="indent"></param>
        public static void LogDebugMessage(string logMessage, IndentType indent = IndentType.None)
        {
            // With debugging off nothing is queued and the indentation stays as it is.
            if (!m_IsDebug)
            {
                return;
            }

            // Indent raises the count before the line but updates the string only after it, so
            // that line keeps the old level. Outdent lowers both first. E.g. from 0, an Indent
            // line has no spaces, the next line has two, and an Outdent line has none.
            if (indent == IndentType.Indent)
            {
                m_IndentCount = m_IndentCount + 2;
            }
            else if (indent == IndentType.Outdent)
            {
                m_IndentCount = m_IndentCount - 2;
                if (m_IndentCount < 0)
                {
                    m_IndentCount = 0;
                }
                m_IndentStr = m_IndentCount > 0 ? string.Empty.PadRight(m_IndentCount) : string.Empty;
            }

            try
            {
                lock (MessageLock)
                {
                    if (logMessage != null)
                    {
                        // Line format: DateTime.Now in current-culture form, PIDPrefix, ": ", the
                        // indentation, then the text; a null message only moves the indentation.
                        m_Messages.Add(DateTime.Now.ToString() + PIDPrefix + ": " + m_IndentStr + logMessage);
                    }
                }
            }
            catch
            {
            }

            if (indent == IndentType.Indent)
            {
                m_IndentStr = string.Empty.PadRight(m_IndentCount);
            }
        }
    }
}
