using Microsoft.EntityFrameworkCore;
using PelveTix.PIM.Core.Data.InMemory;

namespace PelveTix.PIM.Core.Data.TestableData;

/// <summary>
/// Loads a tenant's in-memory data into the PIM database. Only rows whose key is not stored yet
/// are added, so loading the same data again adds nothing.
/// </summary>
public class TestableDataHandler
{
    private readonly IEnumerable<ITestableData> _testableData;
    private readonly IPIMStorage _storage;

    public TestableDataHandler(IEnumerable<ITestableData> testableData, IPIMStorage storage)
    {
        _testableData = testableData;
        _storage = storage;
    }

    /// <summary>Initialises the test data of that name for the tenant and loads it; null when no test data has the name.</summary>
    public TenantData? Load(string testableDataName, string tenantId)
    {
        var testableData = _testableData.FirstOrDefault(x => x.Name == testableDataName);
        if (testableData == null) return null;

        testableData.Init(tenantId);
        AddMissingRows(testableData.TenantData);
        return testableData.TenantData;
    }

    /// <summary>A customer's or vendor's Address is added with it.</summary>
    public void AddMissingRows(TenantData tenantData)
    {
        AddMissing(_storage.Customers, tenantData.Customers, x => new object[] { x.CustomerId });
        AddMissing(_storage.Vendors, tenantData.Vendors, x => new object[] { x.VendorId });
        AddMissing(_storage.Catalogs, tenantData.Catalogs, x => new object[] { x.CatalogId });
        AddMissing(_storage.Categories, tenantData.Categories, x => new object[] { x.CategoryId });
        AddMissing(_storage.Products, tenantData.Products, x => new object[] { x.ProductId });
        AddMissing(_storage.ProductVariants, tenantData.ProductVariants, x => new object[] { x.ProductVariantId });
        AddMissing(_storage.CustomerCatalogs, tenantData.CustomerCatalogs, x => new object[] { x.CustomerId, x.CatalogId });
        AddMissing(_storage.CatalogProductVariants, tenantData.CatalogProductVariants, x => new object[] { x.CatalogId, x.ProductVariantId });
        AddMissing(_storage.VendorProductVariants, tenantData.VendorProductVariants, x => new object[] { x.VendorId, x.ProductVariantId });
        _storage.SaveChanges();
    }

    /// <summary>The ids hold the tenant id, so a lookup by key finds only the tenant's own row.</summary>
    private static void AddMissing<T>(DbSet<T> stored, List<T> rows, Func<T, object[]> key) where T : class
    {
        stored.AddRange(rows.Where(x => stored.Find(key(x)) == null).ToList());
    }
}
