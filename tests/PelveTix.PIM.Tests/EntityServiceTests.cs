/*
 * Tests the six entity services directly, without HTTP: every call runs in its own DI scope, and
 * every test runs on a tenant of its own. Helpers switch on a kind string to pick the matching
 * service and model for add, update, delete and latest sync date. Stored, Fields and Db read back
 * what was written through a separate scope. SeedGraph writes a small linked graph straight into
 * storage, and its DataEntrySource decides whether the seeded product and variant count as manual
 * or System rows, which governs whether their relations may change.
 */
using Microsoft.EntityFrameworkCore;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Models.Catalog;
using PelveTix.PIM.Core.Models.Category;
using PelveTix.PIM.Core.Models.Customer;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.PIM.Core.Models.Vendor;
using PelveTix.PIM.Core.Services.Catalog;
using PelveTix.PIM.Core.Services.Category;
using PelveTix.PIM.Core.Services.Customer;
using PelveTix.PIM.Core.Services.Product;
using PelveTix.PIM.Core.Services.ProductVariant;
using PelveTix.PIM.Core.Services.Vendor;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Tests;

/// <summary>
/// The entity services of the started program, each call in a scope of its own, each test on a
/// tenant of its own. Kinds: customer, vendor, catalog, category, product, variant.
/// </summary>
[Collection(nameof(PIMAppCollection))]
public class EntityServiceTests(PIMAppFactory factory)
{
    /// <summary>
    /// This is the exact text the services return for a missing row, a soft-deleted row or a row of
    /// another tenant.
    /// </summary>
    private const string NotFound = "Entity could not be found, or it might have been deleted";
    /// <summary>
    /// xUnit creates a new class instance for each test case, so every test and every theory row
    /// gets a fresh tenant and cannot see other rows.
    /// </summary>
    private readonly string _tenant = "T_" + Guid.NewGuid().ToString("N");

    /// <summary>
    /// The switch helpers below send any string other than the first five kinds to their variant
    /// arm.
    /// </summary>
    public static TheoryData<string> Kinds => new() { "customer", "vendor", "catalog", "category", "product", "variant" };

    [Theory]
    [MemberData(nameof(Kinds))]
    public async Task Add_update_and_delete_write_the_row(string kind)
    {
        // Add writes FriendlyId and Name, and Fields reads both back by reflection.
        Assert.Empty((await Add(kind, Id("a"), "F1", "First")).Errors);
        Assert.Equal(("F1", "First"), Fields(kind, Id("a")));

        Assert.Empty((await Update(kind, Id("a"), "F2", "Second")).Errors);
        Assert.Equal(("F2", "Second"), Fields(kind, Id("a")));
        // Customer and vendor helpers set Address.City to the name. Address.Name also ending up as
        // "Second" shows that the update copies the entity name onto the address.
        if (kind is "customer" or "vendor")
        {
            var address = Db(db => kind == "customer" ? db.Customers.Find(Id("a")).Address : db.Vendors.Find(Id("a")).Address);
            Assert.Equal(("Second", "Second"), (address.Name, address.City));
        }

        Assert.Empty((await Delete(kind, Id("a"))).Errors);
        // The row survives the delete, with DeletedUtc set.
        Assert.NotNull(Stored(kind, Id("a")).DeletedUtc);
    }

    [Theory]
    [InlineData("catalog-customer")]
    [InlineData("catalog-variant")]
    [InlineData("vendor-variant")]
    [InlineData("product-variant")]
    [InlineData("category-product")]
    [InlineData("category-connection")]
    public async Task Link_removal_removes_the_link_only(string link)
    {
        // The rows are seeded as Manual, because some links on System rows cannot be removed (see
        // A_System_link_is_not_removed).
        SeedGraph(DataEntrySource.Manual);

        Assert.Empty((await RemoveLink(link)).Errors);
        Assert.False(Linked(link));
        // Removing a link must not soft-delete the customer, product or variant at either end.
        Assert.True(Db(db => db.Customers.Find(Id("u")).DeletedUtc == null && db.Products.Find(Id("p")).DeletedUtc == null
                             && db.ProductVariants.Find(Id("v")).DeletedUtc == null));
        // With the link already gone, a second removal reports one error that starts with "Failed
        // to remove".
        Assert.StartsWith("Failed to remove", Assert.Single((await RemoveLink(link)).Errors));
    }

    [Fact]
    public async Task AddProductsToCategory_moves_live_products_but_not_a_System_one()
    {
        // The graph's product p is a System row in category c.
        SeedGraph(DataEntrySource.System);
        // The second category c2 and product p2 are seeded without a source, so p2 is not the
        // System row.
        Seed(new Category(_tenant) { CategoryId = Id("c2"), Name = "C2" }, new Product(_tenant) { ProductId = Id("p2"), Name = "P2" });

        // Three ids are moved to c2: the System product p, the movable p2, and an id that does not
        // exist.
        var response = await Call<CategoryProductService>(s => Task.FromResult(s.AddProductsToCategory([Id("p"), Id("p2"), Id("none")], Id("c2"), _tenant)));

        // p is refused for being System and the unknown id for being missing, which gives exactly
        // two errors. Only p2 moves.
        Assert.Equal(2, response.Errors.Count);
        // p stays in c and p2 now sits in c2.
        Assert.Equal((Id("c"), Id("c2")), Db(db => (db.Products.Find(Id("p")).CategoryId, db.Products.Find(Id("p2")).CategoryId)));
    }

    [Fact]
    public async Task AnonymizeItemsAsync_renames_customers_deleted_longer_ago_than_the_days_only()
    {
        var now = DateTime.UtcNow;
        // The "1", "2" and "3" prefixes fix the sort order by CustomerId. The deletions fall 31
        // and 29 days back, one on each side of the 30-day limit.
        Seed(new Customer(_tenant) { CustomerId = Id("1old"), Name = "Old", DeletedUtc = now.AddDays(-31) },
            new Customer(_tenant) { CustomerId = Id("2recent"), Name = "Recent", DeletedUtc = now.AddDays(-29) },
            new Customer(_tenant) { CustomerId = Id("3live"), Name = "Live" });

        var customers = factory.Get<ICustomerService>(out var scope);
        // The call takes no tenant, so it may touch every tenant. The assert below looks only at
        // this test's tenant.
        using (scope) await customers.AnonymizeItemsAsync(30);

        // Only the customer deleted 31 days ago gets the name "-". The recently deleted and the
        // live customer keep their names.
        Assert.Equal(new[] { "-", "Recent", "Live" },
            Db(db => db.Customers.Where(x => x.TenantId == _tenant).OrderBy(x => x.CustomerId).Select(x => x.Name).ToList()));
    }

    [Theory]
    [MemberData(nameof(Kinds))]
    public async Task Latest_sync_date_is_the_max_of_the_live_System_rows(string kind)
    {
        // Traced: a is System at day, b is System at day+2 but deleted, c is Manual at day+3. The
        // latest live System date is therefore day itself.
        var day = new DateTime(2024, 5, 1, 8, 0, 0);
        await Add(kind, Id("a"), "A", "A", source: DataEntrySource.System, syncDate: day);
        await Add(kind, Id("b"), "B", "B", source: DataEntrySource.System, syncDate: day.AddDays(2));
        await Add(kind, Id("c"), "C", "C", syncDate: day.AddDays(3));
        await Delete(kind, Id("b"));

        Assert.Equal(day, await LatestSyncDate(kind));
    }

    [Theory]
    [MemberData(nameof(Kinds))]
    public async Task FriendlyId_is_unique_among_the_live_rows_of_the_tenant(string kind)
    {
        await Add(kind, Id("a"), "F", "A");
        await Add(kind, Id("c"), "G", "C");

        // Both an add and an update that reuse F on another live row of the tenant are refused.
        Assert.Equal(CommonErrors.IdNotUnique, Assert.Single((await Add(kind, Id("b"), "F", "B")).Errors));
        Assert.Equal(CommonErrors.IdNotUnique, Assert.Single((await Update(kind, Id("c"), "F", "C")).Errors));
        // The same FriendlyId is accepted under another tenant.
        Assert.Empty((await Add(kind, Id("other"), "F", "Other", tenantId: "T_" + Guid.NewGuid())).Errors);
        // Keeping F on its own row is allowed, so the check leaves out the row being updated.
        Assert.Empty((await Update(kind, Id("a"), "F", "A2")).Errors);
        await Delete(kind, Id("a"));
        // Once a is soft-deleted, F is free again for the id that was refused above.
        Assert.Empty((await Add(kind, Id("b"), "F", "B")).Errors);
    }

    [Theory]
    [MemberData(nameof(Kinds))]
    public async Task Validators_report_a_missing_id_or_name_and_a_long_name(string kind)
    {
        // A null FriendlyId yields only "Id is required", with no second message.
        Assert.Equal("Id is required", Assert.Single((await Add(kind, Id("a"), null, "A")).Errors));
        // An empty name yields two messages, always in this order.
        Assert.Equal(new[] { "Name is required", "Name must be at least 1 characters" }, (await Add(kind, Id("a"), "A", "")).Errors);
        Assert.Equal("Name must be shorter than 50 characters", Assert.Single((await Add(kind, Id("a"), "A", new string('x', 51))).Errors));
        // A name of 50 characters passes and one of 51 fails, so 50 is the largest length allowed
        // despite the wording of the message.
        Assert.Empty((await Add(kind, Id("a"), "A", new string('x', 50))).Errors);
        // This update relies on the row added on the line above, because Update reads its stamp
        // from storage.
        Assert.Equal("Name must be shorter than 50 characters", Assert.Single((await Update(kind, Id("a"), "A", new string('x', 51))).Errors));
        Assert.Equal("Id is required", Assert.Single((await Update(kind, Id("a"), "", "A")).Errors));
    }

    [Theory]
    [MemberData(nameof(Kinds))]
    public async Task Update_refuses_a_stale_or_deleted_row(string kind)
    {
        await Add(kind, Id("a"), "F", "A");
        var modified = Stored(kind, Id("a")).ModifiedUtc;

        // A stamp one minute older than the stored ModifiedUtc is refused as modified.
        Assert.Equal("Entity has been modified", Assert.Single((await Update(kind, Id("a"), "F", "B", modified.AddMinutes(-1))).Errors));
        await Delete(kind, Id("a"));
        // Distinct lets the not-found message appear any number of times, as long as it is the
        // only message.
        Assert.Equal(NotFound, (await Update(kind, Id("a"), "F", "B", modified)).Errors.Distinct().Single());
    }

    [Theory]
    [MemberData(nameof(Kinds))]
    public async Task A_write_that_fails_rethrows_its_own_exception(string kind)
    {
        await Add(kind, Id("a"), "F", "A");

        // The second add passes validation and uniqueness with FriendlyId G, so the insert hits
        // the key clash. The service then lets the DbUpdateException through instead of turning it
        // into an error.
        await Assert.ThrowsAsync<DbUpdateException>(() => Add(kind, Id("a"), "G", "A"));
        // ThrowsAny accepts any subclass, such as TaskCanceledException, for a token that is
        // already cancelled.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Update(kind, Id("a"), "F", "B", cancellationToken: new CancellationToken(true)));
    }

    [Theory]
    [MemberData(nameof(Kinds))]
    public async Task Delete_is_soft_and_repeatable_and_scoped_by_tenant(string kind)
    {
        await Add(kind, Id("a"), "F", "A");
        // A delete under another tenant, or of an unknown id, reports not found and leaves the row
        // live.
        Assert.Equal(NotFound, Assert.Single((await Delete(kind, Id("a"), "T_" + Guid.NewGuid())).Errors));
        Assert.Equal(NotFound, Assert.Single((await Delete(kind, Id("none"))).Errors));
        Assert.Null(Stored(kind, Id("a")).DeletedUtc);

        await Delete(kind, Id("a"));
        var deleted = Stored(kind, Id("a"));
        // A delete sets DeletedUtc and ModifiedUtc to the same instant.
        Assert.Equal(deleted.DeletedUtc, deleted.ModifiedUtc);
        // Deleting again is not an error and does not move ModifiedUtc, so a repeated delete
        // changes nothing.
        Assert.Empty((await Delete(kind, Id("a"))).Errors);
        Assert.Equal(deleted.ModifiedUtc, Stored(kind, Id("a")).ModifiedUtc);
    }

    /// <summary>
    /// A System product may keep category c but may not move to c2 or clear it (null). A System
    /// variant may keep product p but may not move to p2.
    /// </summary>
    [Theory]
    [InlineData("product", "c", true)]
    [InlineData("product", "c2", false)]
    [InlineData("product", null, false)]
    [InlineData("variant", "p", true)]
    [InlineData("variant", "p2", false)]
    public async Task A_System_row_keeps_its_relation(string kind, string relation, bool allowed)
    {
        SeedGraph(DataEntrySource.System);
        Seed(new Category(_tenant) { CategoryId = Id("c2"), Name = "C2" }, new Product(_tenant) { ProductId = Id("p2"), Name = "P2" });

        // The product case updates p and the variant case updates v. A null relation clears
        // CategoryId.
        var errors = (await Update(kind, Id(kind == "product" ? "p" : "v"), "F", "N", relationId: relation == null ? null : Id(relation), source: DataEntrySource.System)).Errors;

        string[] expected = allowed ? [] : ["Unable to change relation data. Entity relations handled by ERP"];
        Assert.Equal(expected, errors);
    }

    [Theory]
    [InlineData("product-variant")]
    [InlineData("category-product")]
    [InlineData("category-connection")]
    public async Task A_System_link_is_not_removed(string link)
    {
        SeedGraph(DataEntrySource.System);

        // Only the product and category link kinds are listed here. Each System one is refused
        // with a message that ends in "Relation handled by ERP".
        Assert.EndsWith("Relation handled by ERP", Assert.Single((await RemoveLink(link)).Errors));
        Assert.True(Linked(link));
    }

    [Theory]
    [InlineData("product", "The requested category does not exist", "The requested category is deleted")]
    [InlineData("variant", "The requested product does not exist", "The requested product is deleted")]
    public async Task Category_or_product_must_be_live_unless_the_check_is_off(string kind, string missing, string deleted)
    {
        SeedGraph(DataEntrySource.Manual);
        // A soft-deleted category and a soft-deleted product share the id "gone", which works
        // because they sit in different tables.
        Seed(new Category(_tenant) { CategoryId = Id("gone"), Name = "G", DeletedUtc = DateTime.UtcNow },
            new Product(_tenant) { ProductId = Id("gone"), Name = "G", DeletedUtc = DateTime.UtcNow });
        // The live relation is category c for a product and product p for a variant.
        var live = Id(kind == "product" ? "c" : "p");

        Assert.Empty((await Add(kind, Id("a"), "A", "A", relationId: live, mustExist: true)).Errors);
        // With mustExist set, adding against a deleted relation reports "does not exist", while
        // the update below reports "is deleted" for the same row.
        Assert.Equal(missing, Assert.Single((await Add(kind, Id("b"), "B", "B", relationId: Id("gone"), mustExist: true)).Errors));
        // Without the check, a deleted relation is accepted on add, and likewise on update at the
        // next but one line.
        Assert.Empty((await Add(kind, Id("b"), "B", "B", relationId: Id("gone"))).Errors);
        Assert.Equal(deleted, Assert.Single((await Update(kind, Id("b"), "B", "B", relationId: Id("gone"), mustExist: true)).Errors));
        Assert.Empty((await Update(kind, Id("b"), "B", "B", relationId: Id("gone"))).Errors);
        Assert.Empty((await Update(kind, Id("b"), "B", "B", relationId: live, mustExist: true)).Errors);
        // Both rows end up pointing at the live relation, because the last update moved b back.
        Assert.Equal((live, live), Db(db => kind == "product"
            ? (db.Products.Find(Id("a")).CategoryId, db.Products.Find(Id("b")).CategoryId)
            : (db.ProductVariants.Find(Id("a")).ProductId, db.ProductVariants.Find(Id("b")).ProductId)));
    }

    /// <summary>
    /// Prefixing the tenant makes keys unique across tests, since each test has its own tenant.
    /// </summary>
    private string Id(string name) => _tenant + "_" + name;

    /// <summary>
    /// The result is awaited inside the using, so the scope stays open until the service call has
    /// finished.
    /// </summary>
    private async Task<TResult> Call<TService, TResult>(Func<TService, Task<TResult>> call)
    {
        var service = factory.Get<TService>(out var scope);
        using (scope) return await call(service);
    }

    /// <summary>
    /// This shortcut fills in ServerResponse as the result type for the common case.
    /// </summary>
    private Task<ServerResponse> Call<TService>(Func<TService, Task<ServerResponse>> call) => Call<TService, ServerResponse>(call);

    /// <summary>
    /// The delegate has to materialise its result before the scope, and with it the storage, is
    /// disposed.
    /// </summary>
    private T Db<T>(Func<IPIMStorage, T> read)
    {
        var db = factory.Get<IPIMStorage>(out var scope);
        using (scope) return read(db);
    }

    /// <summary>
    /// db.Add accepts rows of any entity type, and one SaveChanges writes them all. The count is
    /// returned only because Db needs a result.
    /// </summary>
    private void Seed(params object[] rows) => Db(db =>
    {
        foreach (var row in rows) db.Add(row);
        return db.SaveChanges();
    });

    /// <summary>Category c holds product p with variant v; catalog k links customer u and v; vendor s links v.</summary>
    private void SeedGraph(DataEntrySource source) => Seed(
        new Category(_tenant) { CategoryId = Id("c"), Name = "C" },
        new Product(_tenant) { ProductId = Id("p"), Name = "P", CategoryId = Id("c"), DataEntrySource = source },
        new ProductVariant(_tenant) { ProductVariantId = Id("v"), Name = "V", ProductId = Id("p"), DataEntrySource = source },
        new Catalog(_tenant) { CatalogId = Id("k"), Name = "K" },
        new Customer(_tenant) { CustomerId = Id("u"), Name = "U" },
        new Vendor(_tenant) { VendorId = Id("s"), Name = "S" },
        new CustomerCatalog { TenantId = _tenant, CustomerId = Id("u"), CatalogId = Id("k") },
        new CatalogProductVariant { TenantId = _tenant, CatalogId = Id("k"), ProductVariantId = Id("v") },
        new VendorProductVariant { TenantId = _tenant, VendorId = Id("s"), ProductVariantId = Id("v") });

    /// <summary>
    /// The default arm calls CategoryProductService.DeleteConnection, which is synchronous, wraps
    /// it in Task.FromResult and resolves the service by its concrete type.
    /// </summary>
    private Task<ServerResponse> RemoveLink(string link) => link switch
    {
        "catalog-customer" => Call<ICatalogService>(s => s.DeleteCustomerAsync(Id("u"), Id("k"), _tenant)),
        "catalog-variant" => Call<ICatalogService>(s => s.DeleteProductAsync(Id("v"), Id("k"), _tenant)),
        "vendor-variant" => Call<IVendorService>(s => s.DeleteProductVariantAsync(Id("s"), Id("v"), _tenant)),
        "product-variant" => Call<IProductService>(s => s.DeleteProductVariantAsync(Id("p"), Id("v"), _tenant)),
        "category-product" => Call<ICategoryService>(s => s.DeleteProductAsync(Id("p"), Id("c"), _tenant)),
        _ => Call<CategoryProductService>(s => Task.FromResult(s.DeleteConnection(Id("p"), Id("c"), _tenant)))
    };

    /// <summary>
    /// The product-variant link is the variant's ProductId, and both category kinds fall to the
    /// last arm, which checks the product's CategoryId.
    /// </summary>
    private bool Linked(string link)
    {
        string u = Id("u"), v = Id("v"), p = Id("p");
        return Db(db => link switch
        {
            "catalog-customer" => db.CustomerCatalogs.Any(x => x.CustomerId == u),
            "catalog-variant" => db.CatalogProductVariants.Any(x => x.ProductVariantId == v),
            "vendor-variant" => db.VendorProductVariants.Any(x => x.ProductVariantId == v),
            "product-variant" => db.ProductVariants.Any(x => x.ProductVariantId == v && x.ProductId != null),
            _ => db.Products.Any(x => x.ProductId == p && x.CategoryId != null)
        });
    }

    /// <summary>
    /// Find also returns soft-deleted rows, so callers can inspect DeletedUtc. The BaseEntity type
    /// gives access to DeletedUtc and ModifiedUtc.
    /// </summary>
    private BaseEntity Stored(string kind, string id) => Db<BaseEntity>(db => kind switch
    {
        "customer" => db.Customers.Find(id),
        "vendor" => db.Vendors.Find(id),
        "catalog" => db.Catalogs.Find(id),
        "category" => db.Categories.Find(id),
        "product" => db.Products.Find(id),
        _ => db.ProductVariants.Find(id)
    });

    private (string FriendlyId, string Name) Fields(string kind, string id)
    {
        var row = Stored(kind, id);
        // Both properties are read by reflection, so one helper serves all six entity types.
        return ((string)row.GetType().GetProperty("FriendlyId").GetValue(row), (string)row.GetType().GetProperty("Name").GetValue(row));
    }

    /// <summary>
    /// relationId becomes the product's CategoryId or the variant's ProductId and is ignored for
    /// the other kinds. mustExist is passed to those two services only.
    /// </summary>
    private Task<ServerResponse> Add(string kind, string id, string friendlyId, string name, string tenantId = null, string relationId = null,
        bool mustExist = false, DataEntrySource source = DataEntrySource.Manual, DateTime? syncDate = null)
    {
        tenantId ??= _tenant;
        // `Address = { City = name }` sets City on the Address instance the model already holds,
        // not on a new one.
        return kind switch
        {
            "customer" => Call<ICustomerService>(s => s.AddAsync(new CustomerAddModel
                { CustomerId = id, FriendlyId = friendlyId, Name = name, DataEntrySource = source, SyncDateUtc = syncDate, Address = { City = name } }, tenantId)),
            "vendor" => Call<IVendorService>(s => s.AddAsync(new VendorAddModel
                { VendorId = id, FriendlyId = friendlyId, Name = name, DataEntrySource = source, SyncDateUtc = syncDate, Address = { City = name } }, tenantId)),
            "catalog" => Call<ICatalogService>(s => s.AddAsync(new CatalogAddModel
                { CatalogId = id, FriendlyId = friendlyId, Name = name, DataEntrySource = source, SyncDateUtc = syncDate }, tenantId)),
            "category" => Call<ICategoryService>(s => s.AddAsync(new CategoryAddModel
                { CategoryId = id, FriendlyId = friendlyId, Name = name, DataEntrySource = source, SyncDateUtc = syncDate }, tenantId)),
            "product" => Call<IProductService>(s => s.AddAsync(new ProductAddModel
                { ProductId = id, FriendlyId = friendlyId, Name = name, DataEntrySource = source, SyncDateUtc = syncDate, CategoryId = relationId }, tenantId, default, mustExist)),
            _ => Call<IProductVariantService>(s => s.AddAsync(new ProductVariantAddModel
                { ProductVariantId = id, FriendlyId = friendlyId, Name = name, DataEntrySource = source, SyncDateUtc = syncDate, ProductId = relationId }, tenantId, default, mustExist))
        };
    }

    /// <summary>An edit that starts from the stored ModifiedUtc unless another is given.</summary>
    private Task<ServerResponse> Update(string kind, string id, string friendlyId, string name, DateTime? modifiedUtc = null, string relationId = null,
        bool mustExist = false, DataEntrySource source = DataEntrySource.Manual, CancellationToken cancellationToken = default)
    {
        // Without an explicit stamp, the edit starts from the stored ModifiedUtc and so passes the
        // concurrency check. Updates always use the test's own tenant.
        var modified = modifiedUtc ?? Stored(kind, id).ModifiedUtc;
        return kind switch
        {
            "customer" => Call<ICustomerService>(s => s.UpdateAsync(new CustomerUpdateModel
                { CustomerId = id, FriendlyId = friendlyId, Name = name, DataEntrySource = source, ModifiedUtcDate = modified, Address = { City = name } }, _tenant, cancellationToken)),
            "vendor" => Call<IVendorService>(s => s.UpdateAsync(new VendorUpdateModel
                { VendorId = id, FriendlyId = friendlyId, Name = name, DataEntrySource = source, ModifiedUtcDate = modified, Address = { City = name } }, _tenant, cancellationToken)),
            "catalog" => Call<ICatalogService>(s => s.UpdateAsync(new CatalogUpdateModel
                { CatalogId = id, FriendlyId = friendlyId, Name = name, DataEntrySource = source, ModifiedUtcDate = modified }, _tenant, cancellationToken)),
            "category" => Call<ICategoryService>(s => s.UpdateAsync(new CategoryUpdateModel
                { CategoryId = id, FriendlyId = friendlyId, Name = name, DataEntrySource = source, ModifiedUtcDate = modified }, _tenant, cancellationToken)),
            "product" => Call<IProductService>(s => s.UpdateAsync(new ProductUpdateModel
                { ProductId = id, FriendlyId = friendlyId, Name = name, DataEntrySource = source, ModifiedUtcDate = modified, CategoryId = relationId }, _tenant, cancellationToken, mustExist)),
            _ => Call<IProductVariantService>(s => s.UpdateAsync(new ProductVariantUpdateModel
                { ProductVariantId = id, FriendlyId = friendlyId, Name = name, DataEntrySource = source, ModifiedUtcDate = modified, ProductId = relationId }, _tenant, cancellationToken, mustExist))
        };
    }

    private Task<ServerResponse> Delete(string kind, string id, string tenantId = null)
    {
        // The tenant can be overridden to check that deletes stay within their tenant.
        tenantId ??= _tenant;
        return kind switch
        {
            "customer" => Call<ICustomerService>(s => s.DeleteAsync(id, tenantId)),
            "vendor" => Call<IVendorService>(s => s.DeleteAsync(id, tenantId)),
            "catalog" => Call<ICatalogService>(s => s.DeleteAsync(id, tenantId)),
            "category" => Call<ICategoryService>(s => s.DeleteAsync(id, tenantId)),
            "product" => Call<IProductService>(s => s.DeleteAsync(id, tenantId)),
            _ => Call<IProductVariantService>(s => s.DeleteAsync(id, tenantId))
        };
    }

    /// <summary>
    /// These calls go through the two-type Call overload, because they return DateTime? instead of
    /// ServerResponse.
    /// </summary>
    private Task<DateTime?> LatestSyncDate(string kind) => kind switch
    {
        "customer" => Call<ICustomerService, DateTime?>(s => s.GetLatestSyncDateAsync(_tenant)),
        "vendor" => Call<IVendorService, DateTime?>(s => s.GetLatestSyncDateAsync(_tenant)),
        "catalog" => Call<ICatalogService, DateTime?>(s => s.GetLatestSyncDateAsync(_tenant)),
        "category" => Call<ICategoryService, DateTime?>(s => s.GetLatestSyncDateAsync(_tenant)),
        "product" => Call<IProductService, DateTime?>(s => s.GetLatestSyncDateAsync(_tenant)),
        _ => Call<IProductVariantService, DateTime?>(s => s.GetLatestSyncDateAsync(_tenant))
    };
}
