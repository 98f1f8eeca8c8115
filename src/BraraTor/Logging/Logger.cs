// BraraTor shared core: named loggers handing every message to each registered log writer.
using System;
using System.Collections.Generic;

namespace BraraTor.Logging
{
    public interface ILogWriter
    {
        void Log(string loggerName, Logger.LogLevel level, string message, Exception ex);
    }

    /// <summary>
    /// Loggers are cached by name, so GetInstance with the same name returns the same object, and
    /// every logger writes to one shared list of writers.
    /// </summary>
    public class Logger
    {
        public enum LogLevel { Error, Warn, Info, Debug }

        static readonly List<ILogWriter> writers = new List<ILogWriter>();
        static readonly Dictionary<string, Logger> loggers = new Dictionary<string, Logger>();
        readonly string name;

        Logger(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The lock makes the lookup and the insert one step, so two threads asking for a new name
        /// get a single instance; a null name makes the Dictionary throw.
        /// </summary>
        public static Logger GetInstance(string name)
        {
            lock (loggers)
            {
                Logger logger;
                if (!loggers.TryGetValue(name, out logger))
                    loggers[name] = logger = new Logger(name);
                return logger;
            }
        }

        /// <summary>
        /// Writers are never removed, and adding the same writer twice makes it receive each
        /// message twice.
        /// </summary>
        public static void AddLogWriter(ILogWriter writer)
        {
            lock (writers)
                writers.Add(writer);
        }

        public void error(string message, Exception ex = null) { Write(LogLevel.Error, message, ex); }
        public void warn(string message, Exception ex = null) { Write(LogLevel.Warn, message, ex); }
        public void info(string message, Exception ex = null) { Write(LogLevel.Info, message, ex); }
        public void debug(string message, Exception ex = null) { Write(LogLevel.Debug, message, ex); }

        void Write(LogLevel level, string message, Exception ex)
        {
            ILogWriter[] current;
            // The writers are copied under the lock and called outside it, so writers can be added
            // while a message is being written without breaking the loop. An exception from one
            // writer reaches the caller and the writers after it are skipped.
            lock (writers)
                current = writers.ToArray();
            foreach (var writer in current)
                writer.Log(name, level, message, ex);
        }
    }
}
