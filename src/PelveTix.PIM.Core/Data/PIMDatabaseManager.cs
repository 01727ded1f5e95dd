using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data.Entities;

namespace PelveTix.PIM.Core.Data
{
    /// <summary>
    /// The PIM database on SQLite (in place of SQL Server). Navigations load lazily.
    /// </summary>
    public class PIMDatabaseManager : DbContext, IPIMStorage
    {
        public PIMDatabaseManager(DbContextOptions<PIMDatabaseManager> options) : base(options)
        {
        }

        public DbSet<Customer> Customers { get; set; }
        public DbSet<Vendor> Vendors { get; set; }
        public DbSet<Address> Addresses { get; set; }
        public DbSet<Catalog> Catalogs { get; set; }
        public DbSet<Category> Categories { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<ProductVariant> ProductVariants { get; set; }
        public DbSet<CustomerCatalog> CustomerCatalogs { get; set; }
        public DbSet<CatalogProductVariant> CatalogProductVariants { get; set; }
        public DbSet<VendorProductVariant> VendorProductVariants { get; set; }

        public Task<IDbContextTransaction> BeginTransactionAsync() => Database.BeginTransactionAsync();

        /// <summary>SQLite with lazy-loading proxies, and the PIM database attached as [PIM].</summary>
        public static void Configure(DbContextOptionsBuilder options, string connectionString)
        {
            options.UseLazyLoadingProxies()
                .UseSqlite(connectionString)
                .AddInterceptors(new AttachPIMInterceptor(), new DeferredTransactionInterceptor());
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Customer>().HasKey(x => x.CustomerId);
            modelBuilder.Entity<Vendor>().HasKey(x => x.VendorId);
            modelBuilder.Entity<Catalog>().HasKey(x => x.CatalogId);
            modelBuilder.Entity<Category>().HasKey(x => x.CategoryId);
            modelBuilder.Entity<Product>().HasKey(x => x.ProductId);
            modelBuilder.Entity<ProductVariant>().HasKey(x => x.ProductVariantId);
            modelBuilder.Entity<CustomerCatalog>().HasKey(x => new { x.CustomerId, x.CatalogId });
            modelBuilder.Entity<CatalogProductVariant>().HasKey(x => new { x.CatalogId, x.ProductVariantId });
            modelBuilder.Entity<VendorProductVariant>().HasKey(x => new { x.VendorId, x.ProductVariantId });

            modelBuilder.Entity<CustomerCatalog>().HasOne(x => x.Customer).WithMany(x => x.CustomersCatalogs).HasForeignKey(x => x.CustomerId);
            modelBuilder.Entity<CustomerCatalog>().HasOne(x => x.Catalog).WithMany(x => x.CustomersCatalogs).HasForeignKey(x => x.CatalogId);
            modelBuilder.Entity<CatalogProductVariant>().HasOne(x => x.Catalog).WithMany(x => x.CatalogProductVariants).HasForeignKey(x => x.CatalogId);
            modelBuilder.Entity<CatalogProductVariant>().HasOne(x => x.ProductVariant).WithMany(x => x.CatalogProductVariants).HasForeignKey(x => x.ProductVariantId);
            modelBuilder.Entity<VendorProductVariant>().HasOne(x => x.Vendor).WithMany(x => x.VendorProductVariants).HasForeignKey(x => x.VendorId);
            modelBuilder.Entity<VendorProductVariant>().HasOne(x => x.ProductVariant).WithMany(x => x.VendorProductVariants).HasForeignKey(x => x.ProductVariantId);
        }

        /// <summary>
        /// Transactions take their write lock when they first write, not when they begin: a
        /// transaction that began by locking every database of the connection would also lock the
        /// file attached as [PIM], which is the same file, and fail.
        /// </summary>
        private class DeferredTransactionInterceptor : DbTransactionInterceptor
        {
            public override InterceptionResult<DbTransaction> TransactionStarting(DbConnection connection, TransactionStartingEventData eventData, InterceptionResult<DbTransaction> result)
            {
                return InterceptionResult<DbTransaction>.SuppressWithResult(((SqliteConnection)connection).BeginTransaction(eventData.IsolationLevel, deferred: true));
            }

            public override ValueTask<InterceptionResult<DbTransaction>> TransactionStartingAsync(DbConnection connection, TransactionStartingEventData eventData, InterceptionResult<DbTransaction> result, CancellationToken cancellationToken = default)
            {
                return ValueTask.FromResult(TransactionStarting(connection, eventData, result));
            }
        }

        /// <summary>
        /// The given SQL names its tables [PIM].Table. SQLite reads [PIM] as a database name, so
        /// every opened connection attaches its own database file under that name (a pooled
        /// connection keeps it). Each connection it creates gets a lower() that lowercases every
        /// letter, as .NET and SQL Server do, where SQLite's own lowercases A-Z only; the
        /// connection registers it again on every open.
        /// </summary>
        private class AttachPIMInterceptor : DbConnectionInterceptor
        {
            public override DbConnection ConnectionCreated(ConnectionCreatedEventData eventData, DbConnection result)
            {
                ((SqliteConnection)result).CreateFunction("lower", (string? text) => text?.ToLower(), isDeterministic: true);
                return result;
            }

            public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
            {
                using var command = CreateAttachCommand(connection);
                if (command != null) command.ExecuteNonQuery();
            }

            public override async Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
            {
                await using var command = CreateAttachCommand(connection);
                if (command != null) await command.ExecuteNonQueryAsync(cancellationToken);
            }

            private static DbCommand? CreateAttachCommand(DbConnection connection)
            {
                using (var check = connection.CreateCommand())
                {
                    check.CommandText = "SELECT COUNT(*) FROM pragma_database_list WHERE name = 'PIM'";
                    if (Convert.ToInt64(check.ExecuteScalar()) > 0) return null;
                }
                var command = connection.CreateCommand();
                command.CommandText = "ATTACH DATABASE $file AS PIM";
                command.Parameters.Add(new SqliteParameter("$file", ((SqliteConnection)connection).DataSource));
                return command;
            }
        }
    }
}
