/*
 * Entity Framework row for one XML document, with its status, creation time, optional send time,
 * response and error text. Many RealTimeES events may point at it.
 */
namespace VATReportingFiler.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("RealTimeESXML")]
    public class RealTimeESXML
    {
        public int ID { get; set; }

        [Required]
        public string DocumentXML { get; set; }

        [Required]
        [StringLength(200)]
        public string Status { get; set; }

        public DateTime XmlCreated { get; set; }

        /// <summary>
        /// Nullable, so a row can be stored before any send time is known.
        /// </summary>
        public DateTime? XmlSent { get; set; }

        public string XMLResponse { get; set; }

        public string Error { get; set; }

        public virtual ICollection<RealTimeES> RealTimeES { get; set; }
    }
}
