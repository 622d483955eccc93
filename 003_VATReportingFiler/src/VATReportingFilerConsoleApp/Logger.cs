/*
 * Echoes each message to the console and queues it as a timestamped transmission-log row on the
 * shared database context.
 */
using System;
using VATReportingFiler.Data;

namespace VATReportingFiler
{
    public class Logger
    {
        private readonly RealTimeEntities _dbContext;

        public Logger(RealTimeEntities dbContext)
        {
            _dbContext = dbContext;
        }

        public void Log(string logMessage)
        {
            Console.WriteLine(logMessage);
            // The row is only added to the context; it reaches the database when the owner of the
            // context calls SaveChanges.
            _dbContext.RealTimeTransmissionLog.Add(new RealTimeTransmissionLog {DateTimeStamp = DateTime.Now, LogMessage = logMessage});
        }
    }
}
