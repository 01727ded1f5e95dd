using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.TenantMigration;
using PelveTix.PIM.Core.Services.TenantMigration;

namespace PelveTix.PIM.Core.Services.TenantMigrationServices;

/// <summary>
/// Reads one tenant's live rows (DeletedUtc null) as migration models; Id is the entity's key.
/// </summary>
public class PIMTenantMigrationDataFetchService : IPIMTenantMigrationDataFetchService
{
    private readonly IPIMStorage _storage;

    public PIMTenantMigrationDataFetchService(IPIMStorage storage)
    {
        _storage = storage;
    }

    public List<PIM_CatalogMigrationModel> GetCatalogs(string tenantId) =>
        _storage.Catalogs.Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
            .Select(x => new PIM_CatalogMigrationModel { Id = x.CatalogId, FriendlyId = x.FriendlyId, TenantId = x.TenantId, Name = x.Name, Description = x.Description, ExternalId = x.ExternalId })
            .ToList();

    public List<PIM_CategoryMigrationModel> GetCategories(string tenantId) =>
        _storage.Categories.Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
            .Select(x => new PIM_CategoryMigrationModel { Id = x.CategoryId, FriendlyId = x.FriendlyId, TenantId = x.TenantId, Name = x.Name, Description = x.Description, ExternalId = x.ExternalId })
            .ToList();

    public List<PIM_CustomerMigrationModel> GetCustomers(string tenantId) =>
        _storage.Customers.Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
            .Select(x => new PIM_CustomerMigrationModel { Id = x.CustomerId, FriendlyId = x.FriendlyId, TenantId = x.TenantId, Name = x.Name, Description = x.Description, ExternalId = x.ExternalId })
            .ToList();

    /// <summary>
    /// A deleted category is not exported, so a product keeps no reference to it; the same holds
    /// for a variant's deleted product.
    /// </summary>
    public List<PIM_ProductMigrationModel> GetProducts(string tenantId) =>
        _storage.Products.Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
            .Select(x => new PIM_ProductMigrationModel { Id = x.ProductId, FriendlyId = x.FriendlyId, TenantId = x.TenantId, Name = x.Name, Description = x.Description, ExternalId = x.ExternalId, CategoryId = x.Category.DeletedUtc == null ? x.CategoryId : null })
            .ToList();

    /// <summary>
    /// The variants' catalog links travel in the CatalogProductVariants link list, which the export
    /// leaves out with the catalogs, so the model's own list stays empty.
    /// </summary>
    public List<PIM_ProductVariantMigrationModel> GetProductVariants(string tenantId) =>
        _storage.ProductVariants.Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
            .Select(x => new PIM_ProductVariantMigrationModel { Id = x.ProductVariantId, FriendlyId = x.FriendlyId, TenantId = x.TenantId, Name = x.Name, Description = x.Description, ExternalId = x.ExternalId, ProductId = x.Product.DeletedUtc == null ? x.ProductId : null })
            .ToList();

    public List<PIM_VendorMigrationModel> GetVendors(string tenantId) =>
        _storage.Vendors.Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
            .Select(x => new PIM_VendorMigrationModel { Id = x.VendorId, FriendlyId = x.FriendlyId, TenantId = x.TenantId, Name = x.Name, Description = x.Description, ExternalId = x.ExternalId })
            .ToList();

    /// <summary>Links of live customers to live catalogs only, so every link has both its rows in the export.</summary>
    public List<PIM_CustomerCatalogMigrationModel> GetCustomerCatalogs(string tenantId) =>
        _storage.CustomerCatalogs.Where(x => x.TenantId == tenantId && x.Customer.DeletedUtc == null && x.Catalog.DeletedUtc == null)
            .Select(x => new PIM_CustomerCatalogMigrationModel { TenantId = x.TenantId, CustomerId = x.CustomerId, CatalogId = x.CatalogId })
            .ToList();

    public List<PIM_CatalogProductVariantMigrationModel> GetCatalogProductVariants(string tenantId) =>
        _storage.CatalogProductVariants.Where(x => x.TenantId == tenantId && x.Catalog.DeletedUtc == null && x.ProductVariant.DeletedUtc == null)
            .Select(x => new PIM_CatalogProductVariantMigrationModel { TenantId = x.TenantId, CatalogId = x.CatalogId, ProductVariantId = x.ProductVariantId })
            .ToList();
}
