/*
 * Entity Framework row for one reporting event on a document: what happened, its processing status
 * and error details, and the reporter and partner identifiers. It links optionally to a shared
 * RealTimeESXML row through XmlID and Xml.
 */
namespace VATReportingFiler.Data
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class RealTimeES
    {
        public int ID { get; set; }

        [Required]
        [StringLength(200)]
        public string Event { get; set; }

        public DateTime EventCreated { get; set; }

        public Guid UUID { get; set; }

        public int DocumentID { get; set; }

        [Required]
        [StringLength(200)]
        public string Proc_Status { get; set; }

        public DateTime Proc_StatusUpdated { get; set; }

        /// <summary>
        /// By Entity Framework convention (navigation name plus key name), this nullable column is
        /// the foreign key for Xml, so an event can exist before it is tied to an XML row.
        /// </summary>
        public int? XmlID { get; set; }

        [StringLength(200)]
        public string ErrorCode { get; set; }

        public string ErrorDescription { get; set; }

        public DateTime ReportingDate { get; set; }

        [StringLength(200)]
        public string Reporter_Nif { get; set; }

        [StringLength(200)]
        public string Partner_OtherID_Country { get; set; }

        [StringLength(200)]
        public string Partner_OtherID_Type { get; set; }

        [StringLength(200)]
        public string Partner_OtherID_ID { get; set; }

        [Required]
        [StringLength(255)]
        public string DocumentNumber { get; set; }

        public DateTime InvoiceDate { get; set; }

        public int ReporterID { get; set; }

        /// <summary>
        /// Null fails validation but an empty string passes, so a partner can be saved without a
        /// NIF value.
        /// </summary>
        [Required(AllowEmptyStrings=true)]
        [StringLength(200)]
        public string Partner_Nif { get; set; }

        [StringLength(200)]
        public string Partner_Name { get; set; }

        public virtual RealTimeESXML Xml { get; set; }

        /// <summary>
        /// This length limit, like the others here, is checked when changes are saved, so a longer
        /// key makes SaveChanges throw.
        /// </summary>
        [StringLength(565)]
        public string InvoiceKey { get; set; }

        public string EventXml { get; set; }
    }
}
