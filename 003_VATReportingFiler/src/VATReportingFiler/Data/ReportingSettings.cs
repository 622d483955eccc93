/*
 * Key-value setting row keyed by a name of up to 255 characters. It carries an unbounded value, an
 * integer type code and an optional owner of up to 50 characters.
 */
namespace VATReportingFiler.Data
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("ReportingSettings")]
    public class ReportingSettings
    {
        [Key]
        [Required]
        [StringLength(255)]
        public string ReportingSettingsName { get; set; }

        public string ReportingSettingsValue { get; set; }

        [Required]
        public int ReportingSettingsType { get; set; }

        [StringLength(50)]
        public string Owner { get; set; }
    }
}
