/*
 * Declares synchronous bulk imports, one per entity kind, each taking a collection of the same
 * migration model types the fetch service returns.
 */
using PelveTix.PIM.Core.Models.TenantMigration;

namespace PelveTix.PIM.Core.Services.TenantMigration;

public interface IPIMTenantMigrationImportService
{
    /// <summary>
    /// None of these methods takes a tenant id.
    /// </summary>
    void ImportCatalogs(ICollection<PIM_CatalogMigrationModel> models);
    void ImportCategories(ICollection<PIM_CategoryMigrationModel> models);
    void ImportCustomers(ICollection<PIM_CustomerMigrationModel> models);
    void ImportProducts(ICollection<PIM_ProductMigrationModel> models);
    void ImportProductVariants(ICollection<PIM_ProductVariantMigrationModel> models);
    void ImportVendors(ICollection<PIM_VendorMigrationModel> models);
}
