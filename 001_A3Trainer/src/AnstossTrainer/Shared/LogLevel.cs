/*
 * Log severities, numbered implicitly from Debug as 0 up to Error as 3.
 */
namespace AnstossTrainer.Shared
{
    internal enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
    }
}
