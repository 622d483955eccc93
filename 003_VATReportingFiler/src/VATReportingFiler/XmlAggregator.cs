using System;
using System.Collections.Generic;
using System.Linq;
using VATReportingFiler.Data;

namespace VATReportingFiler
{
    public class XmlAggregator
    {
        public XmlAggregator()
        {
        }

        /// <summary>
        /// Finds all the RealTimeES entries that represent the same event and aggregates the documents for the event originating from the same reporting company.
        /// It is necessary to do this as the Tax Authorities only allow a maximum of 10000 documents in a single request.
        /// </summary>
        public void AggregateEventXmls(RealTimeEntities dbContext, Logger logger, SiiEvent siiEvent)
        {
            string sqlEventName = siiEvent.AsSqlString();
            // Takes only rows for this event whose XmlID is -9999999. They are grouped per
            // reporter so each combined document comes from one company.
            var xmlsWithSameParty = dbContext.RealTimeES.Where(r => r.XmlID == -9999999 && r.Event == sqlEventName).GroupBy(r => r.ReporterID);
            xmlsWithSameParty.ToList().ForEach(reporterEvents =>
            {
                var reporterEventList = reporterEvents.ToList();
                // Example: 25000 rows give 25000 / 10000 + 1 = 3 batches of 10000, 10000 and 5000.
                // Math.Min sizes the last batch so GetRange stays inside the list.
                int numberOfBatches = reporterEventList.Count / 10000 + 1;
                for (int i = 0; i < numberOfBatches; i++)
                {
                    // Process in batches of 10000 for as documents could not be sent if they exceed this count.
                    var batch = reporterEventList.GetRange(index: i * 10000, count: Math.Min(10000, reporterEventList.Count - (i * 10000)));
                    this.AggregateEventXmlsBatch(batch, dbContext, logger, siiEvent);
                }
            });
        }

        private void AggregateEventXmlsBatch(List<RealTimeES> eventXmls, RealTimeEntities dbContext, Logger logger, SiiEvent siiEvent)
        {
            Dictionary<string, List<RealTimeES>> combineDocuments = new Dictionary<string, List<RealTimeES>>();

            void AssignCabeceraKeyToEntry(System.Xml.XmlNode cabecera, RealTimeES realTimeEs)
            {
                // Entries are grouped by the exact cabecera markup. Headers whose text differs in
                // any way end up in separate documents.
                var key = cabecera.OuterXml;
                if (combineDocuments.TryGetValue(key, out var entries))
                {
                    entries.Add(realTimeEs);
                }
                else
                {
                    var newEntry = new List<RealTimeES>() { realTimeEs };
                    combineDocuments.Add(key, newEntry);
                }
            }

            eventXmls.ForEach(e =>
            {
                // Rows skipped here are left unchanged, keeping their XmlID, so the selection
                // picks them up again on a later run.
                if (string.IsNullOrEmpty(e.EventXml))
                {
                    logger.Log($"No xml for event with ID [{e.ID}]");
                    return;
                }
                var eventXml = new SiiXml(e.EventXml);
                var cabecera = eventXml.GetCabeceraNode();
                if (cabecera == null)
                {
                    logger.Log($"No cabecera node found in xml for event with ID [{e.ID}]");
                    return;
                }

                if (eventXml.GetDataNodeFromXml() == null)
                {
                    logger.Log($"No document data found in xml for event with ID [{e.ID}]");
                    return;
                }

                if (siiEvent.IsRedeliverEvent() == false)
                {
                    AssignCabeceraKeyToEntry(cabecera, e);
                    return;
                }

                // A redelivery is compared with the latest accepted submission of the same invoice
                // within the same event category, excluding this row.
                var eventsInSameCategory = siiEvent.EventsOfSameCategory().Select(x => x.AsSqlString()).ToList();
                // The category check runs in memory after ToList, over rows ordered newest first
                // by Proc_StatusUpdated.
                var previousEvent = dbContext.RealTimeES
                    .Where(r => r.InvoiceKey == e.InvoiceKey &&
                                (r.Proc_Status == "Accepted" || r.Proc_Status == "AcceptedWithErrors") &&
                                r.ID != e.ID)
                    .OrderByDescending(r => r.Proc_StatusUpdated)
                    .ToList()
                    .FirstOrDefault(d => eventsInSameCategory.Exists(x => x == d.Event));
                if (previousEvent == null)
                {
                    AssignCabeceraKeyToEntry(cabecera, e);
                    return;
                }

                if (!Enum.TryParse(previousEvent.Event, out SiiEvent parsedPreviousEvent))
                {
                    logger.Log($"Failed to parse [{previousEvent.Event}]. Seems not to be a valid event type");
                    return;
                }

                // If the previous submission was a delete, or has no XML, there is nothing to
                // compare against, so the event is sent.
                if (parsedPreviousEvent.IsDeleteEvent())
                {
                    AssignCabeceraKeyToEntry(cabecera, e);
                    return;
                }

                if (string.IsNullOrEmpty(previousEvent.EventXml))
                {
                    AssignCabeceraKeyToEntry(cabecera, e);
                    return;
                }

                var previousXml = new SiiXml(previousEvent.EventXml);
                // Data identical to the last accepted version is not resent. The row is marked
                // Ignore_XmlDuplicate and its XmlID is cleared, so the selection above no longer
                // matches it.
                if (eventXml.HasSameData(previousXml))
                {
                    e.Proc_Status = "Ignore_XmlDuplicate";
                    e.XmlID = null;
                    logger.Log($"Ignoring ID [{e.ID}] because it has the same XML as event with ID [{previousEvent.ID}]");
                }
                else
                    AssignCabeceraKeyToEntry(cabecera, e);
            });

            dbContext.SaveChanges();

            void CreateCombinedXmlDocuments(string key)
            {
                // Fetch all events with same cabecera but leave out the first, as it is considered the 'root' document into which the other documents in the batch are combined.
                var rtEventsQuery = combineDocuments[key];
                var eventXmlQueryBuilder = rtEventsQuery.Select(e => new SiiXml(e.EventXml)).ToList();

                // XML document containing the cabecera and a collection of 'DataNodes'
                var aggregatedDocument = eventXmlQueryBuilder[0];
                eventXmlQueryBuilder.Skip(1).ToList().ForEach(doc =>
                {
                    aggregatedDocument.AppendDataNode(doc.GetDataNodeFromXml());
                });

                // Now store this new document, combined but with the cabecera of the first document, in RealTimeESXML, with status New
                // The next WinService action will grab everything from RealTimeESXML that is New and sends the documents to Spanish Tax Authorities
                var eventXmlRow = new RealTimeESXML()
                {
                    DocumentXML = aggregatedDocument.GetXml(),
                    Status = "NEW",
                    XmlCreated = DateTime.Now
                };
                dbContext.RealTimeESXML.Add(eventXmlRow);
                // Saved first so the database-generated ID of the new row is available to link the
                // source rows.
                dbContext.SaveChanges();
                var xmlId = eventXmlRow.ID;

                // Update all rows included in this combined document with the new RealTimeESXML id.
                rtEventsQuery.ForEach(e => { e.XmlID = xmlId; });
                // Once XmlID is set to the new row's ID, these rows no longer carry -9999999 and
                // are not aggregated again.
                dbContext.SaveChanges();
            }

            if (combineDocuments.Any())
            {
                var toCombineIds = combineDocuments.Keys.ToList();
                toCombineIds.ForEach(CreateCombinedXmlDocuments);
            }
        }
    }
}
