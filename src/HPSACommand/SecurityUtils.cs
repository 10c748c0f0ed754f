using System;
using System.IO;
using System.Security.Principal;

namespace HPSACommand
{
    static class SecurityUtils
    {
        /// <summary>
        /// True when the current Windows account is in BUILTIN\Power Users.
        /// </summary>
        internal static bool IsPowerUserAccount()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.PowerUser);
        }

        /// <summary>
        /// True when the current Windows account is in Administrators.
        /// </summary>
        internal static bool IsUserAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Deletes the path when it is a symbolic link or junction, the link itself and not its
        /// target.
        /// </summary>
        /// <returns>False only when a link could not be deleted; true for a path that is no link or does not exist.</returns>
        internal static bool DeleteSymbolicIfExist(string path)
        {
            try
            {
                if (!File.Exists(path) && !Directory.Exists(path))
                {
                    return true;
                }
                FileAttributes attributes = File.GetAttributes(path);
                if ((attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                {
                    return true;
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("SecurityUtils - DeleteSymbolicIfExist() - Deleting link: " + path);
                }
                // Deleting a directory link without recursion removes the link, not the target's
                // contents.
                if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    Directory.Delete(path, false);
                }
                else
                {
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("SecurityUtils - DeleteSymbolicIfExist() - Exception: " + exc.Message);
                }
                return false;
            }
        }
    }
}
