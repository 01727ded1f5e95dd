using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.TenantMigration;
using PelveTix.Shared.Core.Models.TenantMigration;

namespace PelveTix.PIM.Core.Services.TenantMigrationServices;

// SKELETON
public class PIMTenantMigrationImportServiceHelper
{
    public PIMTenantMigrationImportServiceHelper(IPIMStorage storage, string tenantId, DateTime now, TenantMigrationImportResult result)
    {
    }

    public void ImportCustomers(ICollection<PIM_CustomerMigrationModel> models) => throw new NotImplementedException();
    public void ImportVendors(ICollection<PIM_VendorMigrationModel> models) => throw new NotImplementedException();
    public void ImportCatalogs(ICollection<PIM_CatalogMigrationModel> models) => throw new NotImplementedException();
    public void ImportCategories(ICollection<PIM_CategoryMigrationModel> models) => throw new NotImplementedException();
    public void ImportProducts(ICollection<PIM_ProductMigrationModel> models) => throw new NotImplementedException();
    public void ImportProductVariants(ICollection<PIM_ProductVariantMigrationModel> models) => throw new NotImplementedException();
    public void ImportCustomerCatalogs(ICollection<PIM_CustomerCatalogMigrationModel> models) => throw new NotImplementedException();
    public void ImportCatalogProductVariants(ICollection<PIM_CatalogProductVariantMigrationModel> models) => throw new NotImplementedException();
}
