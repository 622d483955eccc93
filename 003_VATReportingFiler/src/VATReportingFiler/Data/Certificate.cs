/*
 * Entity Framework entity mapped to the Certificates table, holding a named certificate's raw
 * bytes and an optional password secret. The VAT number collection isn't virtual, so it is not
 * lazy-loaded.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VATReportingFiler.Data
{
    [Table("Certificates")]
    public class Certificate
    {
        [Required]
        public int ID { get; set; }
        [Required]
        public string Name { get; set; }
        public string PasswordSecret { get; set; }
        [Required]
        public byte[] Content { get; set; }
        public List<VATNumbers> VATNumbers { get; set; }
    }
}
