namespace HPSACommand
{
    /// <summary>
    /// A command picked by CommandEntry from the first argument.
    /// </summary>
    interface ICommand
    {
        /// <summary>
        /// Runs the command with the remaining arguments, each quoted and joined with spaces, and
        /// returns its exit code.
        /// </summary>
        int Execute(string parameter);
    }
}
