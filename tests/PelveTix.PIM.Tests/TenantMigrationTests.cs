/*
 * Each test builds a fresh source tenant with a random suffix, then drives the migration service
 * through export, import and exterminate. It checks the results through per-entity counts from
 * GetInfo and the customer–catalog and catalog–variant link rows. A theory also runs each
 * export-template entity service against one added custom field. Every service call is resolved in
 * its own DI scope, which is disposed once the call returns.
 */
using Microsoft.Extensions.DependencyInjection;
using PelveTix.Base.Core.Data;
using PelveTix.Base.Core.Data.Entities;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.TestableData;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.TenantMigration;
using PelveTix.PIM.Core.Services.TenantMigrationServices;
using PelveTix.PIM.Server.Code.ExportTemplates;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Models.TenantMigration;
using PelveTix.Shared.Core.Services.ExportTemplate;
using PelveTix.Shared.Core.SharedImplementations.AuthContract;

namespace PelveTix.PIM.Tests;

/// <summary>
/// The host-called jobs through the started program's services, each test on a tenant of its own
/// loaded with the VegetableGrower test data: tenant migration and the export template data.
/// </summary>
[Collection(nameof(PIMAppCollection))]
public class TenantMigrationTests
{
    private readonly PIMAppFactory _factory;
    /// <summary>
    /// The random GUID suffixes keep tests on the shared app and database from seeing each other's
    /// rows. xUnit builds a new instance for each test, so every test gets new tenant ids.
    /// </summary>
    private readonly string _tenant = "MIGSRC_" + Guid.NewGuid().ToString("N");
    private readonly string _newTenant = "MIG_" + Guid.NewGuid().ToString("N");

    public TenantMigrationTests(PIMAppFactory factory)
    {
        _factory = factory;
        using var scope = _factory.Services.CreateScope();
        // Loading happens in the constructor, so every test starts from a full VegetableGrower
        // tenant.
        scope.ServiceProvider.GetRequiredService<TestableDataHandler>().Load("VegetableGrower", _tenant);
    }

    public static TheoryData<string> ExportServiceIds => new() { CategoryExportTemplateHelper.Id, ProductExportTemplateHelper.Id, ProductVariantExportTemplateHelper.Id, VendorExportTemplateHelper.Id };

    [Fact]
    public void Import_of_an_export_recreates_the_tenant_rows_and_links_under_the_new_tenant()
    {
        // This round trip feeds the exported JSON straight into an import under the second tenant.
        var result = Migration(x => x.Import(_newTenant, x.Export(_tenant, new TenantMigrationExportFilter())));

        Assert.True(result.IsSuccess);
        Assert.Equal(Counts(_tenant), Counts(_newTenant));
        // The test expects link ids to embed the tenant id. Replacing it maps each source link
        // onto its copy, and both sides are sorted before the comparison.
        Assert.Equal(Links(_tenant).Select(x => x.Replace(_tenant, _newTenant)).Order(), Links(_newTenant));
        Assert.NotEmpty(Links(_newTenant));
        var products = Read(pim => pim.Products.Where(x => x.TenantId == _newTenant).Select(x => new { x.DataEntrySource, CategoryTenantId = x.Category.TenantId }).ToList());
        // Comparing tuples checks both fields at once: each copied product is marked
        // TenantMigration and points at a category of the new tenant.
        Assert.All(products, x => Assert.Equal((DataEntrySource.TenantMigration, _newTenant), (x.DataEntrySource, x.CategoryTenantId)));
    }

    [Fact]
    public void Export_leaving_out_catalogs_holds_no_catalogs_and_no_catalog_links()
    {
        // The entity to exclude is named through SharedIdHelper, so the filter uses the same name
        // the export matches on.
        var filter = new TenantMigrationExportFilter { ExcludedEntityNames = { new SharedIdHelper().GetName<PIMIdDefinition.Catalog>() } };
        var json = Migration(x => x.Export(_tenant, filter));
        var spec = AuthContractJsonConverterFactory.Create().DeserializeObject<PIMTenantMigrationSpecification>(json);

        Assert.Empty(spec.Catalogs.Concat<object>(spec.CustomerCatalogs).Concat(spec.CatalogProductVariants));
        // The raw JSON is searched as well, so "_Catalog_" must appear nowhere, not only in the
        // three catalog lists.
        Assert.DoesNotContain("_Catalog_", json);
        Assert.NotEmpty(spec.Customers);
        Assert.NotEmpty(spec.ProductVariants);
    }

    [Fact]
    public void Exterminate_deletes_the_tenant_rows_but_its_demo_rows()
    {
        // One customer is switched to Demo before the wipe, so it is the row expected to survive.
        var demoCustomerId = Read(pim =>
        {
            var customer = pim.Customers.First(x => x.TenantId == _tenant);
            customer.DataEntrySource = DataEntrySource.Demo;
            pim.SaveChanges();
            return customer.CustomerId;
        });

        Migration(x => { x.Exterminate(_tenant); return 0; });

        // GetInfo reports six entity counts here. After the wipe, only the first one is left,
        // holding the single demo customer.
        Assert.Equal(new[] { 1, 0, 0, 0, 0, 0 }, Counts(_tenant));
        Assert.Equal(demoCustomerId, Read(pim => pim.Customers.Single(x => x.TenantId == _tenant).CustomerId));
        Assert.Empty(Links(_tenant));
    }

    [Fact]
    public void Import_records_each_row_whose_id_is_in_use_and_adds_the_others()
    {
        var json = Migration(x => x.Export(_tenant, new TenantMigrationExportFilter()));
        var spec = AuthContractJsonConverterFactory.Create().DeserializeObject<PIMTenantMigrationSpecification>(json);
        var customer = spec.Customers.First();
        // Adding the same customer twice makes the second copy clash on its id during import.
        spec.Customers.Add(customer);

        var first = Migration(x => x.Import(_newTenant, AuthContractJsonConverterFactory.Create().SerializeObject(spec)));

        var error = Assert.Single(first.Errors);
        // The reported id is the exported id with the placeholder replaced by the new tenant id.
        Assert.Equal(("Customer", customer.Id.Replace(SharedTenantMigrationHelper.TenantPlaceholder, _newTenant), CommonErrors.IdNotUnique), (error.EntityName, error.EntityId, error.Message));
        // Equal counts show the duplicate was skipped while every other row was still added.
        Assert.Equal(Counts(_tenant), Counts(_newTenant));

        var second = Migration(x => x.Import(_newTenant, json));

        // Re-importing into the filled tenant rejects every row and every link. For example, 20
        // rows and 5 links give 25 IdNotUnique errors, and the counts stay unchanged.
        Assert.Equal(Counts(_tenant).Sum() + Links(_tenant).Count, second.Errors.Count(x => x.Message == CommonErrors.IdNotUnique));
        Assert.Equal(Counts(_tenant), Counts(_newTenant));
    }

    [Theory]
    [MemberData(nameof(ExportServiceIds))]
    public void Export_service_data_has_the_static_columns_and_a_custom_field_value(string exportServiceId)
    {
        // The scope returned by Get owns the resolved service and is disposed by the using block.
        var service = _factory.Get<IExportTemplateEntityServiceResolver>(out var scope).ResolveById(exportServiceId);
        using (scope)
        {
            // Picks the first entity of the tenant and its friendly id, choosing the table by
            // service id; any other id falls through to vendors.
            var ids = Read(pim => exportServiceId switch
            {
                var id when id == CategoryExportTemplateHelper.Id => pim.Categories.Where(x => x.TenantId == _tenant).Select(x => new[] { x.CategoryId, x.FriendlyId }).First(),
                var id when id == ProductExportTemplateHelper.Id => pim.Products.Where(x => x.TenantId == _tenant).Select(x => new[] { x.ProductId, x.FriendlyId }).First(),
                var id when id == ProductVariantExportTemplateHelper.Id => pim.ProductVariants.Where(x => x.TenantId == _tenant).Select(x => new[] { x.ProductVariantId, x.FriendlyId }).First(),
                _ => pim.Vendors.Where(x => x.TenantId == _tenant).Select(x => new[] { x.VendorId, x.FriendlyId }).First()
            });
            var (entityId, friendlyId) = (ids[0], ids[1]);
            var customFieldId = "cf_" + Guid.NewGuid().ToString("N");
            var storage = scope.ServiceProvider.GetRequiredService<IStorage>();
            // A custom field titled "Note" is attached to the service's entity kind, with one
            // value for the chosen entity.
            storage.CustomFields.Add(new CustomField { CustomFieldId = customFieldId, TenantId = _tenant, CustomFieldEntityId = service.CustomFieldEntityId, Title = "Note" });
            storage.CustomFieldValues.Add(new CustomFieldValue { CustomFieldId = customFieldId, EntityId = entityId, TenantId = _tenant, StringValue = "A note" });
            storage.SaveChanges();

            var properties = service.GetAllProperties(_tenant);
            var chosen = service.GetData(new List<string> { entityId }, new List<string> { customFieldId }, new Dictionary<string, string>(), _tenant);
            var all = service.GetAllEntitiesData(new List<string> { customFieldId }, new Dictionary<string, string>(), _tenant);

            Assert.Contains(properties, x => x.Id == customFieldId && x.IsCustomField && x.Name.EndsWith(" - Note"));
            Assert.Equal(properties.Select(x => x.Id).Order(), chosen.Select(x => x.PropertyId).Order());
            // The first row of the data is expected to hold the friendly id.
            Assert.Equal(friendlyId, chosen[0].Values.Single());
            Assert.Equal("A note", chosen.Single(x => x.PropertyId == customFieldId).Values.Single());
            // The first row across all entities lists the friendly ids. Its index locates the
            // chosen entity's column in every other row.
            var allIds = all[0].Values;
            Assert.Equal("A note", all.Single(x => x.PropertyId == customFieldId).Values[allIds.IndexOf(friendlyId)]);
            Assert.All(all, x => Assert.Equal(allIds.Count, x.Values.Count));
        }
    }

    /// <summary>
    /// Every call gets a fresh scope, so nothing cached by an earlier call leaks into the next one.
    /// </summary>
    private T Migration<T>(Func<PIMTenantMigrationService, T> call)
    {
        var service = _factory.Get<PIMTenantMigrationService>(out var scope);
        using (scope)
        {
            return call(service);
        }
    }

    private List<int> Counts(string tenantId) => Migration(x => x.GetInfo(tenantId).AvailableEntities.Select(y => y.Count).ToList());

    /// <summary>
    /// Links are joined with "|" and sorted in memory after ToList, so comparisons do not depend on
    /// database order.
    /// </summary>
    private List<string> Links(string tenantId) => Read(pim =>
        pim.CustomerCatalogs.Where(x => x.TenantId == tenantId).Select(x => x.CustomerId + "|" + x.CatalogId)
            .Concat(pim.CatalogProductVariants.Where(x => x.TenantId == tenantId).Select(x => x.CatalogId + "|" + x.ProductVariantId))
            .ToList().Order().ToList());

    private T Read<T>(Func<IPIMStorage, T> query)
    {
        var storage = _factory.Get<IPIMStorage>(out var scope);
        using (scope)
        {
            return query(storage);
        }
    }
}
