/*
 * Builds an in-memory seed data set for one tenant: Init resets TenantData and fills it through
 * the Add helpers, which build each entity and its link rows. Every id comes from Id<T>, so
 * customers, vendor links and catalog links refer to rows by key without looking them up. All rows
 * share the single timestamp read at the start of Init.
 */
using PelveTix.PIM.Core.Data.DataImporters.Foundation;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Data.Generators;
using PelveTix.PIM.Core.Data.InMemory;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Server.Code.ExportTemplates;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;

namespace PelveTix.PIM.Core.Data.TestableData;

/// <summary>
/// A vegetable grower: shops and a restaurant supplier as customers, two farms as vendors, and
/// every vegetable in one pack per weight class. Ids hold the tenant id and a fixed key, so the
/// same rows come out for a tenant every time.
/// </summary>
public class TestableVegetableGrowerData : ITestableData
{
    /// <summary>Small packs are sold in the retail catalog, large ones in the wholesale catalog.</summary>
    private static readonly Dictionary<ProductWeightType, (string Pack, string[] CatalogKeys)> Packs = new()
    {
        [ProductWeightType.Light] = ("500 g bag", new[] { "retail" }),
        [ProductWeightType.Medium] = ("2 kg box", new[] { "retail", "wholesale" }),
        [ProductWeightType.Heavy] = ("10 kg sack", new[] { "wholesale" })
    };

    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly SharedIdHelper _idHelper;
    /// <summary>
    /// Set by Init and read by every helper, so none of them may run before Init.
    /// </summary>
    private string _tenantId;
    /// <summary>
    /// Read once per Init, so all rows of one run carry identical CreatedUtc and ModifiedUtc.
    /// </summary>
    private DateTime _now;

    public TestableVegetableGrowerData(IDateTimeProvider dateTimeProvider, SharedIdHelper idHelper)
    {
        _dateTimeProvider = dateTimeProvider;
        _idHelper = idHelper;
    }

    public string Name => "VegetableGrower";
    /// <summary>
    /// Replaced on each Init, so a second Init starts from an empty set rather than adding
    /// duplicates.
    /// </summary>
    public TenantData TenantData { get; private set; } = new();

    public void Init(string tenantId)
    {
        _tenantId = tenantId;
        _now = _dateTimeProvider.Now();
        TenantData = new TenantData();

        // The helpers compute referenced ids from keys and never look rows up, so the keys used
        // below must match the keys added here; the order of the calls does not change the ids.
        AddCatalog("retail", "Retail assortment", "Bags and boxes for grocery stores");
        AddCatalog("wholesale", "Wholesale assortment", "Boxes and sacks for restaurants and wholesalers");
        // Each customer is linked to exactly one catalog, given by its last argument.
        AddCustomer("green-basket", "Green Basket Market", "Storgatan 12", "411 38", "Göteborg", "retail");
        AddCustomer("fresh-corner", "Fresh Corner Grocery", "Drottninggatan 5", "111 51", "Stockholm", "retail");
        AddCustomer("city-kitchen", "City Kitchen Supply", "Södra Förstadsgatan 40", "211 43", "Malmö", "wholesale");
        AddVendor("valley-farm", "Valley Farm", "Dalvägen 3", "532 92", "Skara");
        AddVendor("coast-greenhouse", "Coast Greenhouse", "Strandvägen 18", "263 61", "Viken");
        AddCategory("root", "Root vegetables");
        AddCategory("fruit", "Fruit vegetables");
        AddCategory("leaf", "Leaf vegetables");
        // Six products with three packs each give eighteen variants, eighteen vendor links and
        // twenty-four catalog links.
        AddProduct("carrot", "Carrot", "root", "valley-farm");
        AddProduct("potato", "Potato", "root", "valley-farm");
        AddProduct("tomato", "Tomato", "fruit", "coast-greenhouse");
        AddProduct("cucumber", "Cucumber", "fruit", "coast-greenhouse");
        AddProduct("lettuce", "Lettuce", "leaf", "coast-greenhouse");
        AddProduct("spinach", "Spinach", "leaf", "valley-farm");
    }

    /// <summary>
    /// Example: tenant t1, key carrot and PIMIdDefinition.Product give t1_PIM_, then the name
    /// _idHelper returns for that type, then _carrot. The same key under different id types gives
    /// different ids, so a customer and its address can share a key.
    /// </summary>
    private string Id<T>(string key) where T : IIdDefinition, new() => $"{_tenantId}_PIM_{_idHelper.GetName<T>()}_{key}";

    /// <summary>
    /// The address id reuses the owner's key under the address id type; all customer and vendor
    /// keys differ, so no two addresses collide. Contact details are fixed apart from the email,
    /// which is built from the key.
    /// </summary>
    private Address CreateAddress(string key, string name, string street, string postalCode, string city) => new(_tenantId)
    {
        Id = Id<PIMIdDefinition.Address>(key),
        Name = name,
        Street = street,
        PostalCode = postalCode,
        City = city,
        CountryCode = "SE",
        EmailAddress = $"info@{key}.example",
        PhoneNumber = "+46 31 123 45 67",
        CreatedUtc = _now,
        ModifiedUtc = _now
    };

    private void AddCatalog(string key, string name, string description)
    {
        TenantData.Catalogs.Add(new Catalog(_tenantId)
        {
            CatalogId = Id<PIMIdDefinition.Catalog>(key),
            Name = name,
            Description = description,
            FriendlyId = key.ToUpperInvariant(),
            // The tenant's default export templates, so that the feed API serves these catalogs.
            CategoryExportTemplateId = PIMFoundationDataInjector.GetDefaultExportTemplateId(_tenantId, CategoryExportTemplateHelper.Id),
            ProductExportTemplateId = PIMFoundationDataInjector.GetDefaultExportTemplateId(_tenantId, ProductExportTemplateHelper.Id),
            ExportTemplateId = PIMFoundationDataInjector.GetDefaultExportTemplateId(_tenantId, ProductVariantExportTemplateHelper.Id),
            CreatedUtc = _now,
            ModifiedUtc = _now
        });
    }

    private void AddCustomer(string key, string name, string street, string postalCode, string city, string catalogKey)
    {
        var customer = new Customer(_tenantId)
        {
            CustomerId = Id<PIMIdDefinition.Customer>(key),
            Name = name,
            FriendlyId = key.ToUpperInvariant(),
            Address = CreateAddress(key, name, street, postalCode, city),
            CreatedUtc = _now,
            ModifiedUtc = _now
        };
        TenantData.Customers.Add(customer);
        // The catalog id is computed from catalogKey and not checked, so an unknown key yields a
        // link to a catalog that is not in TenantData.
        TenantData.CustomerCatalogs.Add(new CustomerCatalog { TenantId = _tenantId, CustomerId = customer.CustomerId, CatalogId = Id<PIMIdDefinition.Catalog>(catalogKey) });
    }

    private void AddVendor(string key, string name, string street, string postalCode, string city)
    {
        TenantData.Vendors.Add(new Vendor(_tenantId)
        {
            VendorId = Id<PIMIdDefinition.Vendor>(key),
            Name = name,
            FriendlyId = key.ToUpperInvariant(),
            Address = CreateAddress(key, name, street, postalCode, city),
            CreatedUtc = _now,
            ModifiedUtc = _now
        });
    }

    private void AddCategory(string key, string name)
    {
        TenantData.Categories.Add(new Category(_tenantId)
        {
            CategoryId = Id<PIMIdDefinition.Category>(key),
            Name = name,
            FriendlyId = key.ToUpperInvariant(),
            CreatedUtc = _now,
            ModifiedUtc = _now
        });
    }

    /// <summary>
    /// Adds the product, then for each entry of Packs one variant with its vendor link and catalog
    /// links.
    /// </summary>
    private void AddProduct(string key, string name, string categoryKey, string vendorKey)
    {
        var product = new Product(_tenantId)
        {
            ProductId = Id<PIMIdDefinition.Product>(key),
            Name = name,
            FriendlyId = key.ToUpperInvariant(),
            CategoryId = Id<PIMIdDefinition.Category>(categoryKey),
            CreatedUtc = _now,
            ModifiedUtc = _now
        };
        TenantData.Products.Add(product);

        // Example for carrot: the Light entry gives variant key carrot-light, name "Carrot, 500 g
        // bag", friendly id CARROT-LIGHT, one vendor link and a retail link; Medium links to both
        // retail and wholesale.
        foreach (var (weightType, (pack, catalogKeys)) in Packs)
        {
            // The enum name is lowercased so variant ids keep the lowercase key style.
            var variantKey = $"{key}-{weightType}".ToLowerInvariant();
            var variant = new ProductVariant(_tenantId)
            {
                ProductVariantId = Id<PIMIdDefinition.ProductVariant>(variantKey),
                Name = $"{name}, {pack}",
                FriendlyId = variantKey.ToUpperInvariant(),
                ProductId = product.ProductId,
                CreatedUtc = _now,
                ModifiedUtc = _now
            };
            TenantData.ProductVariants.Add(variant);
            // All packs of a product share the product's vendor.
            TenantData.VendorProductVariants.Add(new VendorProductVariant { TenantId = _tenantId, VendorId = Id<PIMIdDefinition.Vendor>(vendorKey), ProductVariantId = variant.ProductVariantId });
            foreach (var catalogKey in catalogKeys)
            {
                TenantData.CatalogProductVariants.Add(new CatalogProductVariant { TenantId = _tenantId, CatalogId = Id<PIMIdDefinition.Catalog>(catalogKey), ProductVariantId = variant.ProductVariantId });
            }
        }
    }
}
