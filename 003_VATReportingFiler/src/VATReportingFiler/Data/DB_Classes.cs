/*
 * Entity Framework 6 mappings for the Companies and RealTimeTransmissionLog tables. Also holds an
 * exception that turns entity validation failures into a readable message.
 * RealTimeTransmissionState flips a shared "filing running" flag through raw SQL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Text;

namespace VATReportingFiler.Data
{
    [Table("Companies")]
    public class Companies
    {
        public Companies()
        {
            // New instances start with an empty collection, so adding VAT numbers needs no null
            // check.
            this.VATNumbers = new List<VATNumbers>();
        }

        [Key]
        [Required]
        public int ID { get; set; }

        public string Code { get; set; }


        /// <summary>
        /// Stored as an int; other code compares it against ReporterTypes values, for example &gt;=
        /// TicketBai.
        /// </summary>
        public int ReporterType { get; set; }

        public virtual ICollection<VATNumbers> VATNumbers { get; set; }
    }
    public class FormattedDbEntityValidationException : Exception
    {
        /// <summary>
        /// A null message makes base.Message the default text, which is used only when the inner
        /// exception is not a validation exception.
        /// </summary>
        public FormattedDbEntityValidationException(DbEntityValidationException innerException) : base(null, innerException)
        {
        }

        public override string Message
        {
            get
            {
                var innerException = InnerException as DbEntityValidationException;
                if (innerException != null)
                {
                    var sb = new StringBuilder();

                    sb.AppendLine();
                    sb.AppendLine();
                    // Writes one line per failing entity with its type and state, then one line
                    // per failing property.
                    foreach (var eve in innerException.EntityValidationErrors)
                    {
                        sb.AppendLine(string.Format("- Entity of type \"{0}\" in state \"{1}\" has the following validation errors:",
                            eve.Entry.Entity.GetType().FullName, eve.Entry.State));
                        foreach (var ve in eve.ValidationErrors)
                        {
                            // The value shown is the entity's current value for the failing
                            // property.
                            sb.AppendLine(string.Format("-- Property: \"{0}\", Value: \"{1}\", Error: \"{2}\"",
                                ve.PropertyName, eve.Entry.CurrentValues.GetValue<object>(ve.PropertyName), ve.ErrorMessage));
                        }
                    }
                    sb.AppendLine();

                    return sb.ToString();
                }

                return base.Message;
            }
        }
    }

    [Table("RealTimeTransmissionLog")]
    public class RealTimeTransmissionLog
    {
        public int ID { get; set; }
        [Required]
        public DateTime DateTimeStamp { get; set; }
        [Required]
        public string LogMessage { get; set; }
    }

    public class RealTimeTransmissionState
    {
        public static bool SetImmediateFilingProgress(DbContext dbContext, bool running)
        {
            // The WHERE clause only matches rows holding the opposite value, so the update acts as
            // a compare-and-set: running=true becomes SET 1 WHERE 0.
            string setImmediateFilingProcess = $"UPDATE RealTimeTransmissionState SET ImmediateFilingProcessRunning = {Convert.ToInt32(running).ToString()} WHERE ImmediateFilingProcessRunning = {Convert.ToInt32(!running).ToString()}";
            // Returns true only if a row actually changed; a flag that is already set, for example
            // by another running process, gives false.
            return dbContext.Database.ExecuteSqlCommand(setImmediateFilingProcess) > 0;
        }
    }
}
