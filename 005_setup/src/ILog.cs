namespace setup
{
    /// <summary>
    /// Interface representing a simple logging system
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Logs an error
        /// </summary>
        /// <param name="strError">Error to log</param>
        void LogError(string strError);
        /// <summary>
        /// Logs a warning
        /// </summary>
        /// <param name="strWarning">Warning to log</param>
        void LogWarning(string strWarning);
        /// <summary>
        /// Logs an information
        /// </summary>
        /// <param name="strInfo">Information to log</param>
        void LogInfo(string strInfo);
        /// <summary>
        /// Logs a diagnostic
        /// </summary>
        /// <param name="strInfo">Diagnostic data to log</param>
        void LogDiag(string strInfo);
    };
}
