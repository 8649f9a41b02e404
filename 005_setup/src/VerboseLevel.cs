using System;

namespace setup
{
    /// <summary>
    /// Verbosity level for messages
    /// </summary>
    [Flags]
        public enum VerboseLevel
    {
        /// <summary>
        /// Quiet mode 
        /// </summary>
        Quiet = 0,
        /// <summary>
        /// Only display errors
        /// </summary>
        Error = 1,
        /// <summary>
        /// Display warnings and errors
        /// </summary>
        Warning = 2,
        /// <summary>
        /// Display information, warnings and errors
        /// </summary>
        Info = 4,
        /// <summary>
        /// Displays everything
        /// </summary>
        Diagnostic = 8
    };
}
