// BraraTor shared core: exception reporting (the Insights service is gone; reports go to the log writers).
using System;
using BraraTor.Logging;

namespace BraraTor
{
    public static class InsightsFacade
    {
        static readonly Logger log = Logger.GetInstance("Insights");

        public static void Report(Exception ex)
        {
            log.error("Reported exception", ex);
        }
    }
}
