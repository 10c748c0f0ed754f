namespace HPSACommand
{
    class Program
    {
        /// <summary>
        /// The process exit code is the command's result.
        /// </summary>
        static int Main(string[] args)
        {
            return CommandEntry.Run(args);
        }
    }
}
