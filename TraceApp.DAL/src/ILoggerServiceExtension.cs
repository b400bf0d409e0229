/*
 * Adds format-string overloads to ILoggerService. Each level-named helper forwards to the
 * level-taking Trace, which formats the message with string.Format and passes the resulting single
 * string to the logger's own Trace.
 */
using System;

namespace TraceApp.DAL
{
    public static class ILoggerServiceExtension
    {
        public static void Trace(this ILoggerService logger, LoggerLevel level, string format, params object[] arg)
        {
            try
            {
                logger.Trace(level, string.Format(format, arg));
            }
            catch (Exception)
            {
                // If formatting or the first log call throws, for instance on a placeholder index
                // with no matching argument, the raw format string is logged instead so the
                // message is not lost.
                logger.Trace(level, format);
            }
        }

        public static void TraceDebug(this ILoggerService logger, string format, params object[] arg)
        {
            logger.Trace(LoggerLevel.DEBUG, format, arg);
        }

        public static void TraceInfo(this ILoggerService logger, string format, params object[] arg)
        {
            logger.Trace(LoggerLevel.INFO, format, arg);
        }

        public static void TraceWarning(this ILoggerService logger, string format, params object[] arg)
        {
            logger.Trace(LoggerLevel.WARNING, format, arg);
        }

        public static void TraceError(this ILoggerService logger, string format, params object[] arg)
        {
            logger.Trace(LoggerLevel.ERROR, format, arg);
        }
    }
}
