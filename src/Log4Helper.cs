/*
 * Static wrappers over log4net, one per level. Each fetches the logger for the given type on every
 * call and forwards the message, passing the exception only when one is given.
 */
using log4net;
using System;

namespace BatteryStudio
{
    public static class Log4Helper
    {
        public static void Fatal(Type type, object message, Exception exception = null)
        {
            ILog logger = LogManager.GetLogger(type);
            // With no exception the single-argument overload is used, so plain messages carry no
            // exception field.
            if (exception == null)
                logger.Fatal(message);
            else
                logger.Fatal(message, exception);
        }

        public static void Error(Type type, object message, Exception exception = null)
        {
            ILog logger = LogManager.GetLogger(type);
            if (exception == null)
                logger.Error(message);
            else
                logger.Error(message, exception);
        }
        public static void Warn(Type type, object message, Exception exception = null)
        {
            ILog logger = LogManager.GetLogger(type);
            if (exception == null)
                logger.Warn(message);
            else
                logger.Warn(message, exception);
        }

        public static void Info(Type type, object message, Exception exception = null)
        {
            ILog logger = LogManager.GetLogger(type);
            if (exception == null)
                logger.Info(message);
            else
                logger.Info(message, exception);
        }

        public static void Debug(Type type, object message, Exception exception = null)
        {
            ILog logger = LogManager.GetLogger(type);
            if (exception == null)
                logger.Debug(message);
            else
                logger.Debug(message, exception);
        }
    }
}
