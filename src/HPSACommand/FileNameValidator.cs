using System.IO;
using System.Text.RegularExpressions;

namespace HPSACommand
{
    static class FileNameValidator
    {
        /// <summary>
        /// False for an empty path, one with invalid path characters, or one with a segment in 8.3
        /// short form such as PROGRA~2.
        /// </summary>
        internal static bool IsValidFileFormat(string path)
        {
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }
            return !Regex.IsMatch(path, @"~\d");
        }
    }
}
