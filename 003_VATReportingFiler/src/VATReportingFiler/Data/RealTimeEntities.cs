/*
 * Entity Framework 6 context over the reporting tables. It exposes one set per entity, rewraps
 * validation failures raised on save and sets two relationships that attributes alone don't state.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Validation;

namespace VATReportingFiler.Data
{
    public class RealTimeEntities : DbContext
    {
        /// <summary>
        /// The "name=" prefix makes Entity Framework take the connection string from configuration
        /// and fail if it is missing.
        /// </summary>
        public RealTimeEntities()
            : base("name=RealTimeEntities")
        {}

        public RealTimeEntities(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {}

        /// <summary>
        /// Only entity validation errors, such as an over-long string or a missing required value,
        /// are rewrapped; all other exceptions pass through unchanged.
        /// </summary>
        public override int SaveChanges()
        {
            try
            {
                return base.SaveChanges();
            }
            catch (DbEntityValidationException ex)
            {
                throw new FormattedDbEntityValidationException(ex);
            }
        }

        public virtual DbSet<RealTimeES> RealTimeES { get; set; }
        public virtual DbSet<RealTimeESXML> RealTimeESXML { get; set; }
        public virtual DbSet<RealTimeTransmissionLog> RealTimeTransmissionLog { get; set; }
        public virtual DbSet<ReportingSettings> ReportingSettings { get; set; }
        public virtual DbSet<VATNumbers> VATNumbers { get; set; }
        public virtual DbSet<Companies> Companies { get; set; }
        public virtual DbSet<Certificate> Certificates { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // One XML row to many events, and optional on the event side, which matches the
            // nullable XmlID.
            modelBuilder.Entity<RealTimeES>()
                .HasOptional(s => s.Xml)
                .WithMany(s => s.RealTimeES);
            // Each VAT number must have a company.
            modelBuilder.Entity<VATNumbers>()
                .HasRequired(c => c.Company);
        }
    }
}
