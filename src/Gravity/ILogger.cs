/*
 * Leveled logging with a format string and optional arguments, as string.Format takes them.
 */
namespace Gravity
{
    public interface ILogger
    {
        void Debug(string format, params object[] args);
        void Info(string format, params object[] args);
        void Warn(string format, params object[] args);
        void Error(string format, params object[] args);
    }
}
