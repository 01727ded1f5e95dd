using PelveTix.PIM.Core.Models.TenantMigration;
using PelveTix.PIM.Core.Services.TenantMigration;

namespace PelveTix.PIM.Core.Services.TenantMigrationServices;

// SKELETON
public class PIMTenantMigrationDataFetchService : IPIMTenantMigrationDataFetchService
{
    public List<PIM_CatalogMigrationModel> GetCatalogs(string tenantId) => throw new NotImplementedException();
    public List<PIM_CategoryMigrationModel> GetCategories(string tenantId) => throw new NotImplementedException();
    public List<PIM_CustomerMigrationModel> GetCustomers(string tenantId) => throw new NotImplementedException();
    public List<PIM_ProductMigrationModel> GetProducts(string tenantId) => throw new NotImplementedException();
    public List<PIM_ProductVariantMigrationModel> GetProductVariants(string tenantId) => throw new NotImplementedException();
    public List<PIM_VendorMigrationModel> GetVendors(string tenantId) => throw new NotImplementedException();
    public List<PIM_CustomerCatalogMigrationModel> GetCustomerCatalogs(string tenantId) => throw new NotImplementedException();
    public List<PIM_CatalogProductVariantMigrationModel> GetCatalogProductVariants(string tenantId) => throw new NotImplementedException();
}
