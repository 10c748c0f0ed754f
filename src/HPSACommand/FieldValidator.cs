namespace HPSACommand
{
    static class FieldValidator
    {
        /// <summary>
        /// Characters that would end the command or redirect it.
        /// </summary>
        private static readonly char[] ForbiddenChars = new char[] { '&', '|', '<', '>', '^', '\r', '\n' };

        /// <summary>
        /// False for a command separator, redirection or line break, and for an odd number of
        /// double quotes, which would break out of CommandEntry's quoting.
        /// </summary>
        internal static bool IsValidCommandLineArgs(string args)
        {
            if (string.IsNullOrEmpty(args))
            {
                return true;
            }
            if (args.IndexOfAny(ForbiddenChars) >= 0)
            {
                return false;
            }
            return args.Split('"').Length % 2 == 1;
        }
    }
}
