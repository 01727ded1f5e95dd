/*
 * Moves one tenant's PIM data in and out as JSON for tenant migration. Export builds a
 * specification through the fetch service, serializes it and applies a tenant-specific rewrite;
 * Import undoes that rewrite, deserializes, feeds each section to an import helper in a fixed
 * order and saves once. Exterminate deletes the tenant's rows with direct SQL, keeping rows whose
 * DataEntrySource is '1'. GetInfo reports how many rows that are not soft-deleted each entity type
 * holds.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using PelveTix.Auth.Contract.Definitions;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.TenantMigration;
using PelveTix.PIM.Core.Services.TenantMigration;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using PelveTix.Shared.Core.Models.TenantMigration;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.SharedImplementations.AuthContract;


namespace PelveTix.PIM.Core.Services.TenantMigrationServices;


public class PIMTenantMigrationService : ITenantMigrationService, IConfigSortable
{
    private readonly IPIMStorage _pimStorage;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly IPIMTenantMigrationDataFetchService _pimTenantMigrationDataFetchService;
    private readonly SharedIdHelper _idHelper;

    public PIMTenantMigrationService(IPIMStorage pimStorage, IDateTimeProvider dateTimeProvider, IPIMTenantMigrationDataFetchService pimTenantMigrationDataFetchService, SharedIdHelper idHelper)
    {
        _pimStorage = pimStorage;
        _dateTimeProvider = dateTimeProvider;
        _pimTenantMigrationDataFetchService = pimTenantMigrationDataFetchService;
        _idHelper = idHelper;
    }
    public string GetModuleName() => "PIM";
    public string GetName()
    {
        // Reflection on the running method gives the type that declares it, so this returns
        // "PIMTenantMigrationService" even when called through a subclass.
        return System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!.Name;
    }

    public double GetSortOrder() => 10;

    public TenantMigrationImportResult Import(string tenantId, string jsonData)
    {
        var result = new TenantMigrationImportResult();

        // The rewrite runs on the raw JSON before deserializing, the reverse of the export step
        // that runs GetExportJsonReplacement after serializing.
        jsonData = SharedTenantMigrationHelper.GetImportJsonReplacement(jsonData, tenantId);
        var spec = AuthContractJsonConverterFactory.Create().DeserializeObject<PIMTenantMigrationSpecification>(jsonData);

        // The helper gets one timestamp taken once for the whole import and the same result object
        // this method returns.
        var importHelper = new PIMTenantMigrationImportServiceHelper(_pimStorage, tenantId, _dateTimeProvider.Now(), result);

        try
        {
            // Standalone entities come first and the two link sets come last, after the entities
            // they connect have been added.
            importHelper.ImportCustomers(spec.Customers);
            importHelper.ImportVendors(spec.Vendors);
            importHelper.ImportCatalogs(spec.Catalogs);
            importHelper.ImportCategories(spec.Categories);
            importHelper.ImportProducts(spec.Products);
            importHelper.ImportProductVariants(spec.ProductVariants);

            importHelper.ImportCustomerCatalogs(spec.CustomerCatalogs);
            importHelper.ImportCatalogProductVariants(spec.CatalogProductVariants);

            // A single SaveChanges commits everything the helper added, so if any import step
            // throws, this call never runs.
            _pimStorage.SaveChanges();
        }
        catch (Exception ex)
        {
            // Failures are recorded in the result rather than rethrown, so callers must inspect
            // the result to detect a failed import.
            result.AddException(ex, null, null);
            return result;
        }

        return result;
    }

    public void Exterminate(string tenantId)
    {
        // This cast throws InvalidCastException if the storage implementation is not a DbContext.
        var dbFacade = ((DbContext)_pimStorage).Database;
        // ExecuteSql turns the interpolated tenantId into a SQL parameter. Each statement runs at
        // once against the database, bypassing the change tracker, and no transaction wraps the
        // set.
        dbFacade.ExecuteSql($"DELETE FROM [PIM].Customers WHERE TenantId={tenantId} AND DataEntrySource != '1'");
        dbFacade.ExecuteSql($"DELETE FROM [PIM].Vendors WHERE TenantId={tenantId} AND DataEntrySource != '1'");
        // Product variants are removed before products, which are removed before categories and
        // catalogs, so child rows go before the rows they may reference.
        dbFacade.ExecuteSql($"DELETE FROM [PIM].ProductVariants WHERE TenantId={tenantId} AND DataEntrySource != '1'");
        dbFacade.ExecuteSql($"DELETE FROM [PIM].Products WHERE TenantId={tenantId} AND DataEntrySource != '1'");
        dbFacade.ExecuteSql($"DELETE FROM [PIM].Categories WHERE TenantId={tenantId} AND DataEntrySource != '1'");
        dbFacade.ExecuteSql($"DELETE FROM [PIM].Catalogs WHERE TenantId={tenantId} AND DataEntrySource != '1'");
    }
    public string Render(PIMTenantMigrationSpecification specification) => AuthContractJsonConverterFactory.Create().SerializeObject(specification);

    public string Export(string tenantId, TenantMigrationExportFilter tenantMigrationExportFilter)
    {
        var pimMigrationSpec = PIMTenantMigrationSpecification.WithExportData(_pimTenantMigrationDataFetchService, tenantId, "0.1", _dateTimeProvider.Now(), tenantMigrationExportFilter, _idHelper);
        // The tenant-specific rewrite is applied to the serialized JSON, and Import undoes it
        // before deserializing.
        return SharedTenantMigrationHelper.GetExportJsonReplacement(Render(pimMigrationSpec), tenantId);
    }

    public TenantMigrationInfo GetInfo(string tenantId)
    {
        var info = new TenantMigrationInfo(tenantId);
        // Each Count is a separate database query that filters by tenant and skips rows with
        // DeletedUtc set. It counts the six entity types only, not the customer-catalog or
        // catalog-variant links.
        info.AvailableEntities.Add(new TenantMigrationEntityInfo()
        {
            Name = _idHelper.GetName<PIMIdDefinition.Customer>(),
            Description = "Customers",
            Count = _pimStorage.Customers.Count(x => x.TenantId == tenantId && !x.DeletedUtc.HasValue),
        });
        info.AvailableEntities.Add(new TenantMigrationEntityInfo()
        {
            Name = _idHelper.GetName<PIMIdDefinition.Vendor>(),
            Description = "Vendors",
            Count = _pimStorage.Vendors.Count(x => x.TenantId == tenantId && !x.DeletedUtc.HasValue),
        });
        info.AvailableEntities.Add(new TenantMigrationEntityInfo()
        {
            Name = _idHelper.GetName<PIMIdDefinition.Category>(),
            Description = "Categories",
            Count = _pimStorage.Categories.Count(x => x.TenantId == tenantId && !x.DeletedUtc.HasValue),
        });
        info.AvailableEntities.Add(new TenantMigrationEntityInfo()
        {
            Name = _idHelper.GetName<PIMIdDefinition.Catalog>(),
            Description = "Catalogs",
            Count = _pimStorage.Catalogs.Count(x => x.TenantId == tenantId && !x.DeletedUtc.HasValue),
        });
        info.AvailableEntities.Add(new TenantMigrationEntityInfo()
        {
            Name = _idHelper.GetName<PIMIdDefinition.Product>(),
            Description = "Products",
            Count = _pimStorage.Products.Count(x => x.TenantId == tenantId && !x.DeletedUtc.HasValue),
        });
        info.AvailableEntities.Add(new TenantMigrationEntityInfo()
        {
            Name = _idHelper.GetName<PIMIdDefinition.ProductVariant>(),
            Description = "Product Variants",
            Count = _pimStorage.ProductVariants.Count(x => x.TenantId == tenantId && !x.DeletedUtc.HasValue),
        });


        return info;
    }
}
