/*
 * Entity Framework row for a company's VAT number in one country, mapped to a table and columns
 * whose names contain spaces. It links to a required company and a certificate.
 */
namespace VATReportingFiler.Data
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("VAT Numbers")]
    public class VATNumbers
    {
        [Key]
        [Required]
        public int ID { get; set; }

        [Column("Company ID")]
        public int CompanyId { get; set; }

        public string Country { get; set; }

        [Column("VAT Number")]
        public string VATNumber { get; set; }

        /// <summary>
        /// Stored as an integer rather than a boolean.
        /// </summary>
        public int ImmediateFilingEnabled { get; set; }

        /// <summary>
        /// A plain string column, kept apart from the SiiCertificate navigation below.
        /// </summary>
        public string ESSIICertificate { get; set; }

        public DateTime? StartDate { get; set; }

        public virtual Companies Company { get; set; }
        public virtual Certificate SiiCertificate { get; set; }
    }
}
