/*
 * Writes each entry to the debug output as "[logger - level] message", adding ", " and the
 * exception text only when an exception is supplied.
 */
using BraraTor.Logging;
using System;

namespace BraraTor.iOS.Logging
{
    public class iOSLogWriter : ILogWriter
    {
        public void Log(String loggerName, Logger.LogLevel level, String message, Exception ex)
        {
            System.Diagnostics.Debug.WriteLine(String.Format("[{0} - {1}] {2}{3}{4}", 
                loggerName,
                level.ToString(),
                message,
                ex != null ? ", " : "",
                ex != null ? ex.ToString() : ""
            ));
        }
    }
}
