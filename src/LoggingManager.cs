/*
 * Exposes two shared log4net loggers, a general log and an entry log, each looked up by name.
 */
using log4net;

namespace HelloDoor
{
    internal class LoggingManager
    {
        public static readonly ILog log = LogManager.GetLogger("RollingLogFileAppender");
        public static readonly ILog entrylog = LogManager.GetLogger("RollingEntryLogFileAppender");
    }
}
