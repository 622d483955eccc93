namespace VATReportingFiler.Data
{
    // Companies.ReporterType: the protocols a reporter files with; from TicketBai on, TicketBai is one of them.
    public enum ReporterTypes
    {
        Sii = 0,
        /// <summary>
        /// XmlDispatcher selects ReporterType &gt;= this value, so later values count as TicketBai
        /// too.
        /// </summary>
        TicketBai = 1
    }
}
