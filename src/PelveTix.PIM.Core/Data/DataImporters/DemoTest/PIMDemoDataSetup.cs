/*
 * Builds one demo customer, vendor, catalog, category, product and product variant for the demo
 * tenant, each with a fixed id. It wires them together through foreign keys, link rows and address
 * navigations, and hands them to TestableDataHandler.AddMissingRows as a single TenantData. Every
 * id is derived from the tenant id and an id definition type, so every run produces the same ids
 * and a rerun finds the rows written before. All rows share one timestamp, read once at the start.
 */
using Microsoft.Extensions.DependencyInjection;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Data.InMemory;
using PelveTix.PIM.Core.Data.TestableData;
using PelveTix.PIM.Core.Definitions;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;

namespace PelveTix.PIM.Core.Data.DataImporters.DemoTest
{
    /// <summary>
    /// One demo row of each kind for the demo tenant, linked to each other. Demo rows survive the
    /// tenant migration's Exterminate. Rows that exist are left as they are.
    /// </summary>
    public class PIMDemoDataSetup : IDemoTestDataSetup
    {
        public void Setup(IServiceProvider serviceProvider)
        {
            // Tenant id of the demo tenant, stamped on every row and every link row below.
            var tenantId = SharedAuthTestDataHelper.GetTenant_Demo().TenantId;
            var idHelper = serviceProvider.GetRequiredService<SharedIdHelper>();
            var now = serviceProvider.GetRequiredService<IDateTimeProvider>().Now();
            // Local id builder: with tenant id D and GetName<T>() returning N, the id is
            // D_PIM_N_demo, and it is the same on every run.
            string Id<T>() where T : IIdDefinition, new() => $"{tenantId}_PIM_{idHelper.GetName<T>()}_demo";
            // Both addresses share the Address id prefix, so only the owner suffix (customer or
            // vendor) keeps their ids apart. Addresses set their own timestamps because the
            // chained assignments below skip them.
            Address CreateAddress(string owner) => new(tenantId)
            {
                Id = $"{Id<PIMIdDefinition.Address>()}_{owner}",
                Name = $"Demo {owner}",
                Street = "Demogatan 1",
                PostalCode = "111 22",
                City = "Stockholm",
                CountryCode = "SE",
                CreatedUtc = now,
                ModifiedUtc = now
            };

            // Customer and vendor carry their addresses only through the Address navigation,
            // because TenantData has no list of addresses.
            var customer = new Customer(tenantId) { CustomerId = Id<PIMIdDefinition.Customer>(), Name = "Demo customer", FriendlyId = "DEMO-CUSTOMER", Address = CreateAddress("customer") };
            var vendor = new Vendor(tenantId) { VendorId = Id<PIMIdDefinition.Vendor>(), Name = "Demo vendor", FriendlyId = "DEMO-VENDOR", Address = CreateAddress("vendor") };
            var catalog = new Catalog(tenantId) { CatalogId = Id<PIMIdDefinition.Catalog>(), Name = "Demo catalog", FriendlyId = "DEMO-CATALOG" };
            var category = new Category(tenantId) { CategoryId = Id<PIMIdDefinition.Category>(), Name = "Demo category", FriendlyId = "DEMO-CATEGORY" };
            // The product points at the category by id and the variant points at the product by
            // id, so these objects must be built in this order to read ids that are already set.
            var product = new Product(tenantId) { ProductId = Id<PIMIdDefinition.Product>(), Name = "Demo product", FriendlyId = "DEMO-PRODUCT", CategoryId = category.CategoryId };
            var variant = new ProductVariant(tenantId) { ProductVariantId = Id<PIMIdDefinition.ProductVariant>(), Name = "Demo product variant", FriendlyId = "DEMO-VARIANT", ProductId = product.ProductId };
            // Chained assignment: one value flows from right to left into all six entities,
            // tagging every row as demo data.
            customer.DataEntrySource = vendor.DataEntrySource = catalog.DataEntrySource = category.DataEntrySource = product.DataEntrySource = variant.DataEntrySource = DataEntrySource.Demo;
            customer.CreatedUtc = vendor.CreatedUtc = catalog.CreatedUtc = category.CreatedUtc = product.CreatedUtc = variant.CreatedUtc = now;
            customer.ModifiedUtc = vendor.ModifiedUtc = catalog.ModifiedUtc = category.ModifiedUtc = product.ModifiedUtc = variant.ModifiedUtc = now;

            // The link rows are plain objects without a tenant constructor, so TenantId is set on
            // each one by hand. Together they tie the customer to the catalog, and both the
            // catalog and the vendor to the variant.
            serviceProvider.GetRequiredService<TestableDataHandler>().AddMissingRows(new TenantData
            {
                Customers = { customer },
                Vendors = { vendor },
                Catalogs = { catalog },
                Categories = { category },
                Products = { product },
                ProductVariants = { variant },
                CustomerCatalogs = { new CustomerCatalog { TenantId = tenantId, CustomerId = customer.CustomerId, CatalogId = catalog.CatalogId } },
                CatalogProductVariants = { new CatalogProductVariant { TenantId = tenantId, CatalogId = catalog.CatalogId, ProductVariantId = variant.ProductVariantId } },
                VendorProductVariants = { new VendorProductVariant { TenantId = tenantId, VendorId = vendor.VendorId, ProductVariantId = variant.ProductVariantId } }
            });
        }
    }
}
