/*
 * Abstraction over the PIM database context: one DbSet per PIM table, plus the DbContext members
 * that callers need to add rows, save and run a transaction.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data.Entities;

namespace PelveTix.PIM.Core.Data
{
    /// <summary>
    /// The PIM database. Every query is scoped by TenantId by its caller.
    /// </summary>
    public interface IPIMStorage
    {
        DbSet<Customer> Customers { get; }
        DbSet<Vendor> Vendors { get; }
        DbSet<Address> Addresses { get; }
        DbSet<Catalog> Catalogs { get; }
        DbSet<Category> Categories { get; }
        DbSet<Product> Products { get; }
        DbSet<ProductVariant> ProductVariants { get; }
        DbSet<CustomerCatalog> CustomerCatalogs { get; }
        DbSet<CatalogProductVariant> CatalogProductVariants { get; }
        DbSet<VendorProductVariant> VendorProductVariants { get; }

        /// <summary>
        /// Lets a caller group several SaveChanges calls so that they commit or roll back together.
        /// </summary>
        Task<IDbContextTransaction> BeginTransactionAsync();
        EntityEntry<TEntity> Add<TEntity>(TEntity entity) where TEntity : class;
        ValueTask<EntityEntry<TEntity>> AddAsync<TEntity>(TEntity entity, CancellationToken cancellationToken = default) where TEntity : class;
        /// <summary>
        /// As in EF Core, nothing reaches the database until SaveChanges runs, and it returns the
        /// number of state entries written.
        /// </summary>
        int SaveChanges();
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    }
}
