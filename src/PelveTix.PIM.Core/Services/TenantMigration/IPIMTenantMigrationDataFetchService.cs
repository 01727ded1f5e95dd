/*
 * Declares per-tenant reads that return migration models as lists, one method per entity kind plus
 * two for customer-catalog and catalog-product-variant pairings.
 */
using PelveTix.PIM.Core.Models.TenantMigration;

namespace PelveTix.PIM.Core.Services.TenantMigration;

public interface IPIMTenantMigrationDataFetchService
{
    /// <summary>
    /// Each getter is synchronous and takes only the tenant id.
    /// </summary>
    List<PIM_CatalogMigrationModel> GetCatalogs(string tenantId);
    List<PIM_CategoryMigrationModel> GetCategories(string tenantId);
    List<PIM_CustomerMigrationModel> GetCustomers(string tenantId);
    List<PIM_ProductMigrationModel> GetProducts(string tenantId);
    List<PIM_ProductVariantMigrationModel> GetProductVariants(string tenantId);
    List<PIM_VendorMigrationModel> GetVendors(string tenantId);
    List<PIM_CustomerCatalogMigrationModel> GetCustomerCatalogs(string tenantId);
    List<PIM_CatalogProductVariantMigrationModel> GetCatalogProductVariants(string tenantId);
}
