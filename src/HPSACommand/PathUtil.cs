/*
 * Resolves the install folder paths from the Program Files location and the process bitness. Each
 * computed value is cached on first read.
 */
using System;
using System.IO;

namespace HPSACommand
{
    class PathUtil
    {
        /// <summary>
        /// The three path fields are computed once, when the class is first used, from
        /// ProgramFilesPath.
        /// </summary>
        internal static readonly string ResourcesPath = Path.Combine(ProgramFilesPath, @"IXVEVO\HPX Support\Resources");

        internal static readonly string SupportFrameworkPath = Path.Combine(ProgramFilesPath, @"IXVEVO\HPX Support");

        internal static readonly string ModulesPath = Path.Combine(ProgramFilesPath, @"IXVEVO\HPX Support\Modules");

        private static string m_progFilesPath = null;   // Program Files path
        internal static string ProgramFilesPath
        {
            get
            {
                if (m_progFilesPath == null)
                {
                    // On 64-bit Windows both branches reach the 32-bit Program Files folder. A
                    // 64-bit process asks for ProgramFilesX86 directly, and a 32-bit process
                    // asking for ProgramFiles is given that same folder by the system.
                    m_progFilesPath = Is64BitProcess ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)
                                                     : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }
                return m_progFilesPath;
            }
        }
        private static string m_hpsaUwpResourcesPath = null;    // Resources path of HPSF UWP SMB package.
        internal static string HPSAUwpResourcesPath
        {
            get
            {
                if (m_hpsaUwpResourcesPath == null)
                {
                    // Every "HPSFCopy" in the current directory becomes "HPSF", so
                    // "D:\Apps\HPSFCopy\Res" gives "D:\Apps\HPSF\Res". The result is cached, so
                    // later changes to the current directory are ignored.
                    m_hpsaUwpResourcesPath = Environment.CurrentDirectory.Replace("HPSFCopy", "HPSF");
                }
                return m_hpsaUwpResourcesPath;
            }
        }

        private static string m_systemRoot = null;  // Windows OS disk root path.
        internal static string SystemRoot
        {
            get
            {
                // Only the drive is kept, so a SystemDirectory of "D:\Win\System32" gives root
                // "D:\" and the result "D:\Windows\System32".
                if (m_systemRoot == null)
                {
                    // Built from the drive of the system folder; the separator keeps GetPathRoot
                    // from throwing where SystemDirectory is empty (Mono).
                    m_systemRoot = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar), "Windows\\System32");
                }
                return m_systemRoot;
            }
        }
        /// <summary>
        /// Checks if process 64-bit
        /// </summary>
        /// <returns>True 64-bit otherwise false</returns>
        internal static bool Is64BitProcess
        {
            get
            {
                bool is64BitMode = true;
                // A pointer size of 4 means a 32-bit process; any other size is treated as 64-bit.
                if (IntPtr.Size == 4) is64BitMode = false;
                return is64BitMode;
            }
        }
    }
}
