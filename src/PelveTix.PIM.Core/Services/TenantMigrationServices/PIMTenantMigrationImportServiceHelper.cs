/*
 * Copies tenant-migration models into new entities of the importing tenant and queues them on the
 * storage's sets. Each public method gives the shared generic Import a set, a key builder and a
 * factory. Import checks every key with Find and then either records a clash in the result object
 * or adds the entity. All rows built by one helper share the same creation time, and clashes from
 * every call collect in the one result object.
 */
using Microsoft.EntityFrameworkCore;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.TenantMigration;
using PelveTix.PIM.Core.Services.TenantMigration;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Models.TenantMigration;

namespace PelveTix.PIM.Core.Services.TenantMigrationServices;

/// <summary>
/// Adds migrated rows under the importing tenant without saving; PIMTenantMigrationService saves
/// once after every step. A row whose key is already in use (stored, or given twice) is recorded
/// in the result and left out, and the other rows go on.
/// </summary>
public class PIMTenantMigrationImportServiceHelper : IPIMTenantMigrationImportService
{
    private readonly IPIMStorage _storage;
    private readonly string _tenantId;
    /// <summary>
    /// One timestamp for the whole run, written to both CreatedUtc and ModifiedUtc of every row
    /// that has them.
    /// </summary>
    private readonly DateTime _now;
    /// <summary>
    /// Passed in by the caller, so clashes added here stay visible to it after the run.
    /// </summary>
    private readonly TenantMigrationImportResult _result;

    public PIMTenantMigrationImportServiceHelper(IPIMStorage storage, string tenantId, DateTime now, TenantMigrationImportResult result)
    {
        _storage = storage;
        _tenantId = tenantId;
        _now = now;
        _result = result;
    }

    public void ImportCustomers(ICollection<PIM_CustomerMigrationModel> models) =>
        Import(models, _storage.Customers, x => new object[] { x.Id }, x => new Data.Entities.Customer(_tenantId)
        {
            CustomerId = x.Id, FriendlyId = x.FriendlyId, Name = x.Name, Description = x.Description, ExternalId = x.ExternalId,
            DataEntrySource = x.DataEntrySource, CreatedUtc = _now, ModifiedUtc = _now
        });

    public void ImportVendors(ICollection<PIM_VendorMigrationModel> models) =>
        Import(models, _storage.Vendors, x => new object[] { x.Id }, x => new Data.Entities.Vendor(_tenantId)
        {
            VendorId = x.Id, FriendlyId = x.FriendlyId, Name = x.Name, Description = x.Description, ExternalId = x.ExternalId,
            DataEntrySource = x.DataEntrySource, CreatedUtc = _now, ModifiedUtc = _now
        });

    public void ImportCatalogs(ICollection<PIM_CatalogMigrationModel> models) =>
        Import(models, _storage.Catalogs, x => new object[] { x.Id }, x => new Data.Entities.Catalog(_tenantId)
        {
            CatalogId = x.Id, FriendlyId = x.FriendlyId, Name = x.Name, Description = x.Description, ExternalId = x.ExternalId,
            DataEntrySource = x.DataEntrySource, CreatedUtc = _now, ModifiedUtc = _now
        });

    public void ImportCategories(ICollection<PIM_CategoryMigrationModel> models) =>
        Import(models, _storage.Categories, x => new object[] { x.Id }, x => new Data.Entities.Category(_tenantId)
        {
            CategoryId = x.Id, FriendlyId = x.FriendlyId, Name = x.Name, Description = x.Description, ExternalId = x.ExternalId,
            DataEntrySource = x.DataEntrySource, CreatedUtc = _now, ModifiedUtc = _now
        });

    public void ImportProducts(ICollection<PIM_ProductMigrationModel> models) =>
        Import(models, _storage.Products, x => new object[] { x.Id }, x => new Data.Entities.Product(_tenantId)
        {
            ProductId = x.Id, FriendlyId = x.FriendlyId, Name = x.Name, Description = x.Description, ExternalId = x.ExternalId,
            CategoryId = x.CategoryId, DataEntrySource = x.DataEntrySource, CreatedUtc = _now, ModifiedUtc = _now
        });

    public void ImportProductVariants(ICollection<PIM_ProductVariantMigrationModel> models) =>
        Import(models, _storage.ProductVariants, x => new object[] { x.Id }, x => new Data.Entities.ProductVariant(_tenantId)
        {
            ProductVariantId = x.Id, FriendlyId = x.FriendlyId, Name = x.Name, Description = x.Description, ExternalId = x.ExternalId,
            ProductId = x.ProductId, DataEntrySource = x.DataEntrySource, CreatedUtc = _now, ModifiedUtc = _now
        });

    /// <summary>
    /// The two link tables are keyed by both ids, in the order the key builder lists them. For
    /// example, customer C1 and catalog K2 give the lookup values {C1, K2} and, on a clash, the
    /// reported id "C1/K2". These entities take the tenant as a property instead of a constructor
    /// argument.
    /// </summary>
    public void ImportCustomerCatalogs(ICollection<PIM_CustomerCatalogMigrationModel> models) =>
        Import(models, _storage.CustomerCatalogs, x => new object[] { x.CustomerId, x.CatalogId }, x => new Data.Entities.CustomerCatalog
        {
            TenantId = _tenantId, CustomerId = x.CustomerId, CatalogId = x.CatalogId
        });

    public void ImportCatalogProductVariants(ICollection<PIM_CatalogProductVariantMigrationModel> models) =>
        Import(models, _storage.CatalogProductVariants, x => new object[] { x.CatalogId, x.ProductVariantId }, x => new Data.Entities.CatalogProductVariant
        {
            TenantId = _tenantId, CatalogId = x.CatalogId, ProductVariantId = x.ProductVariantId
        });

    /// <summary>
    /// key must return values in the order of the entity's key properties, as Find expects; create
    /// runs only for models whose key is free.
    /// </summary>
    private void Import<TModel, TEntity>(ICollection<TModel> models, DbSet<TEntity> stored, Func<TModel, object[]> key, Func<TModel, TEntity> create) where TEntity : class
    {
        foreach (var model in models)
        {
            // Find looks at entities already tracked by the context before asking the database.
            // This is how a key added earlier in this loop, or by an earlier call on the same
            // context, is caught as a duplicate.
            if (stored.Find(key(model)) != null)
            {
                // The clash is filed under the entity type's name and the key values joined with
                // "/", e.g. "Product" and "P1"; the key builder runs a second time for this.
                _result.AddException(new Exception(CommonErrors.IdNotUnique), typeof(TEntity).Name, string.Join("/", key(model)));
                continue;
            }
            stored.Add(create(model));
        }
    }
}
