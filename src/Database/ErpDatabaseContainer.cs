/*
 * Configures two EF Core contexts over SQLite. Each is built from a connection string passed in
 * and uses lazy-loading proxies. ErpDatabaseContainer exposes one DbSet per entity, and
 * ViewsDbContext maps a single read model onto a database view. Beyond conventions and attributes,
 * the only model setup is that view mapping.
 */
using ERP.Database.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace ERP.Database
{
    public class ErpDatabaseContainer : DbContext
    {
        /// <summary>
        /// Kept until OnConfiguring runs, which EF Core does when the context is first used.
        /// </summary>
        private readonly string _connectionString;

        public ErpDatabaseContainer(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Another name for ChangeTracker; settings changed through it apply only to this context
        /// instance.
        /// </summary>
        public ChangeTracker Configuration => ChangeTracker;

        public DbSet<Bom> Boms { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<Order> Orders { get; set; }
        public DbSet<SalesOrderRow> SalesOrderRows { get; set; }
        public DbSet<ComboBoxItem> ComboBoxItems { get; set; }
        public DbSet<PdfTemplate> PdfTemplates { get; set; }
        public DbSet<AttachmentType> AttachmentTypes { get; set; }
        public DbSet<Customer> Customers { get; set; }
        public DbSet<Currency> Currencies { get; set; }
        public DbSet<CarriageType> CarriageTypes { get; set; }
        public DbSet<TransportType> TransportTypes { get; set; }
        public DbSet<PaymentMethod> PaymentMethods { get; set; }
        public DbSet<Quote> Quotes { get; set; }
        public DbSet<QuoteStatus> QuoteStatuses { get; set; }
        public DbSet<QuoteRow> QuoteRows { get; set; }
        public DbSet<Trip> Trips { get; set; }
        public DbSet<ProductTransaction> ProductTransactions { get; set; }
        public DbSet<PurchaseRequest> PurchaseRequests { get; set; }
        public DbSet<PurchaseValidationRule> PurchaseValidationRules { get; set; }
        public DbSet<PurchaseValidation> PurchaseValidations { get; set; }
        public DbSet<Estimate> Estimates { get; set; }
        public DbSet<FefcoBox> FefcoBoxes { get; set; }
        public DbSet<ProductionQuality> ProductionQualities { get; set; }
        public DbSet<SummaryStructureDetail> SummaryStructureDetails { get; set; }
        public DbSet<Cost> Costs { get; set; }
        public DbSet<BomProject> BomProjects { get; set; }
        public DbSet<Prototype> Prototypes { get; set; }

        /// <summary>
        /// The proxies fill virtual navigations on first access, but only for entities this context
        /// materialized and only while it is not disposed; code reading Bom.FefcoBox or
        /// Trip.ProductTransactions depends on this.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
            optionsBuilder.UseLazyLoadingProxies().UseSqlite(_connectionString);
    }
}

namespace ERP.Database.Views
{
    public class ViewsDbContext : DbContext
    {
        private readonly string _connectionString;

        public ViewsDbContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        public ChangeTracker Configuration => ChangeTracker;

        public DbSet<PurchaseRequestsEditableList> PurchaseRequestsEditableList { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
            optionsBuilder.UseLazyLoadingProxies().UseSqlite(_connectionString);

        /// <summary>
        /// ToView maps the type onto the existing PurchaseRequestsEditableList view; EF Core
        /// migrations leave view-mapped types out, so the view has to exist in the database.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder) =>
            modelBuilder.Entity<PurchaseRequestsEditableList>().ToView("PurchaseRequestsEditableList");
    }

    /// <summary>
    /// Mirrors the PurchaseRequest columns, with Id as the key by convention.
    /// </summary>
    public class PurchaseRequestsEditableList
    {
        public int Id { get; set; }
        public string DocumentNumber { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public int InChargeUserId { get; set; }
        public int? GrantingUserId { get; set; }
    }
}
