/*
 * Entry point of one filing run. It resolves the connection string from the command line or,
 * failing that, the registry, and opens a single database context that every later step shares. It
 * sets the immediate-filing progress flag, aggregates XMLs for every SiiEvent, then dispatches all
 * of them. The flag is cleared at the end, and the queued changes and log rows are saved once in
 * the outer finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VATReportingFiler.Data;

namespace VATReportingFiler
{
    internal class Program
    {
        private static async Task Main(string[] args)
        {
            var connectionString = GetConnectionStringFromArguments(args.ToList());
            // An absent or valueless /CONNECTIONSTR switch falls back to the registry value.
            if (string.IsNullOrEmpty(connectionString)) connectionString = ConnectionStrings.GetEngineWarehouseConnectionString();
            connectionString = ConnectionStrings.CleanupConnectionString(connectionString);
            
            using (var dbContext = new RealTimeEntities(connectionString))
            {
                var logger = new Logger(dbContext);

                try
                {
                    // A false result is treated as another run being active; the run logs and
                    // exits, and the outer finally still saves that log row.
                    if (!RealTimeTransmissionState.SetImmediateFilingProgress(dbContext, true))
                    {
                        logger.Log("Cannot start VATReportingFiler because another ImmediateFiling process is already running");
                        return;
                    }

                    try
                    {
                        var xmlAggregator = new XmlAggregator();

                        // Events are aggregated one by one in enum declaration order, and all
                        // aggregation finishes before any sending starts.
                        foreach (var value in (SiiEvent[]) Enum.GetValues(typeof(SiiEvent)))
                        {
                            xmlAggregator.AggregateEventXmls(dbContext, logger, value);
                        }

                        var certificateRepository = new CertificateRepository();
                        var xmlDispatcher = new XmlDispatcher(dbContext, logger, certificateRepository);
                        await xmlDispatcher.SendAll();
                    }
                    catch (Exception ex)
                    {
                        logger.Log(ex.Message);
                    }
                    finally
                    {
                        // Cleared in finally so the flag is released even when aggregation or
                        // sending throws.
                        RealTimeTransmissionState.SetImmediateFilingProgress(dbContext, false);
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(ex.Message);
                }
                finally
                {
                    try
                    {
                        // One save for everything queued on the context; a failure here is only
                        // printed, because the logger itself writes through this context.
                        dbContext.SaveChanges();
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine(exception.Message);
                        // ignored if some exception was thrown in previous try/catch
                    }
                }
            }
        }

        private static string GetConnectionStringFromArguments(IReadOnlyList<string> argsList)
        {
            // Matches the switch case-insensitively and takes the next argument as its value; e.g.
            // ["/connectionStr", "Server=A"] returns "Server=A", while a trailing switch with no
            // value returns empty.
            var indexOfConnectionString = argsList.Select(a => a.ToUpper()).ToList().IndexOf("/CONNECTIONSTR");

            return indexOfConnectionString >= 0 && argsList.Count > indexOfConnectionString + 1
                ? argsList[indexOfConnectionString + 1]
                : string.Empty;
        }
    }
}
