using System.IO;

namespace HPSACommand
{
    /// <summary>
    /// Starts the chat tool and returns immediately.
    /// </summary>
    class OCChatCommand : ICommand
    {
        /// <summary>
        /// Execute command
        /// </summary>
        /// <param name="parameter">Specify arguments include data Serial number, Product number, Product name, Offline data file path, Product type</param>
        /// <returns>Return 0 once OCChat.exe in the Resources folder is started. If target file not exist, return 13.</returns>
        public int Execute(string parameter)
        {
            string strPath = Path.Combine(PathUtil.ResourcesPath, @"OCChat\OCChat.exe");
            // A negative timeout means no wait: 0 once started, or 13 if the file is missing.
            return ProcessUtil.RunProcess(strPath, parameter, false, -1);
        }

    }
}
