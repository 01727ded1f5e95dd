/*
 * Drives the PIM catalog and category MVC screens as a signed-in user, posting forms and checking
 * the redirects, the rendered pages and the rows read back from storage. Setup rows are added
 * through the PIM services or IStorage inside short scopes, each under a prefixed id cut from a
 * new Guid, so reruns and other tests in the shared collection don't clash on ids. A redirect
 * answer counts as a successful post. A refused post answers a page that holds the error text.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using PelveTix.Base.Core.Data;
using PelveTix.Base.Core.Data.Entities;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.Catalog;
using PelveTix.PIM.Core.Models.Category;
using PelveTix.PIM.Core.Models.Customer;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.PIM.Core.Services.Catalog;
using PelveTix.PIM.Core.Services.Category;
using PelveTix.PIM.Core.Services.Customer;
using PelveTix.PIM.Core.Services.Product;
using PelveTix.PIM.Core.Services.ProductVariant;
using PelveTix.PIM.Server.Code.ExportTemplates;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Tests;

/// <summary>The catalog and category screens and the category search, used by a signed-in vg.admin.</summary>
[Collection(nameof(PIMAppCollection))]
public class CatalogCategoryScreenTests(PIMAppFactory factory)
{
    private const string Tenant = PIMAppFactory.TestTenant;

    [Fact]
    public async Task Catalog_is_added_with_its_three_templates_edited_and_a_duplicate_id_refused()
    {
        // One new template per export entity, in the order category, product, variant; the list
        // index picks each one for the form fields below.
        var templates = new[] { CategoryExportTemplateHelper.Id, ProductExportTemplateHelper.Id, ProductVariantExportTemplateHelper.Id }.Select(AddTemplate).ToList();
        var client = await factory.SignedInClientAsync();
        // The first 8 hex characters of a Guid keep the FriendlyId short yet new on each run, e.g.
        // "CA-1a2b3c4d".
        var friendlyId = "CA-" + Guid.NewGuid().ToString("N")[..8];
        var fields = new Dictionary<string, string>
        {
            ["FriendlyId"] = friendlyId, ["Name"] = "Screen catalog",
            ["CategoryExportTemplateId"] = templates[0], ["ProductExportTemplateId"] = templates[1], ["ProductVariantExportTemplateId"] = templates[2]
        };

        Assert.Equal(HttpStatusCode.Redirect, (await client.PostFormAsync("/PIM/Catalog/Add", "/PIM/Catalog/Add", fields)).StatusCode);
        var catalog = Read(x => x.Catalogs.Single(c => c.FriendlyId == friendlyId && c.TenantId == Tenant));
        // The variant template from the ProductVariantExportTemplateId field is stored in the
        // catalog's ExportTemplateId.
        Assert.Equal(templates, new[] { catalog.CategoryExportTemplateId, catalog.ProductExportTemplateId, catalog.ExportTemplateId });

        // Posting the same fields again must fail with the not-unique error and render the form
        // again with the name kept.
        var refused = await (await client.PostFormAsync("/PIM/Catalog/Add", "/PIM/Catalog/Add", fields)).Content.ReadAsStringAsync();
        Assert.Contains(CommonErrors.IdNotUnique, refused);
        Assert.Contains("value=\"Screen catalog\"", refused);

        var editUrl = $"/PIM/Catalog/Edit?id={catalog.CatalogId}";
        var form = await client.GetStringAsync(editUrl);
        Assert.Contains($"selected=\"selected\" value=\"{templates[0]}\"", form);
        // Copies the hidden ModifiedUtcDate from the rendered edit form so it can be posted back
        // unchanged; Groups[1] is empty if the input no longer matches this pattern.
        var modified = Regex.Match(form, "name=\"ModifiedUtcDate\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        // The edit posts no category or product template, and the check below expects the category
        // template to be null afterwards, so a field left out of the post is cleared.
        var edited = await client.PostFormAsync(editUrl, "/PIM/Catalog/Edit", new()
        {
            ["CatalogId"] = catalog.CatalogId, ["FriendlyId"] = friendlyId, ["Name"] = "Renamed catalog", ["ModifiedUtcDate"] = modified, ["ProductVariantExportTemplateId"] = templates[2]
        });

        Assert.Equal(HttpStatusCode.Redirect, edited.StatusCode);
        catalog = Read(x => x.Catalogs.Single(c => c.CatalogId == catalog.CatalogId));
        Assert.Equal(("Renamed catalog", null, templates[2]), (catalog.Name, catalog.CategoryExportTemplateId, catalog.ExportTemplateId));
    }

    [Fact]
    public async Task Catalog_customers_and_variants_are_linked_unlinked_and_shown_on_the_overview()
    {
        // A catalog, two customers and one manual product with two variants, all added through the
        // services so the screen posts start from known rows.
        var catalogId = await AddAsync<ICatalogService>("CA", (s, id) => s.AddAsync(new CatalogAddModel { CatalogId = id, FriendlyId = id, Name = id }, Tenant));
        var customers = new[] { await AddCustomerAsync(), await AddCustomerAsync() };
        var productId = await AddProductAsync(DataEntrySource.Manual, null);
        var variants = new[] { await AddVariantAsync(productId), await AddVariantAsync(productId) };
        var client = await factory.SignedInClientAsync();
        var customersUrl = $"/PIM/Catalog/Customers?id={catalogId}";

        // Links both customers then unlinks the first, and links both variants then unlinks the
        // first; each post is awaited before the next, so the unlinks come after the links.
        var responses = new[]
        {
            await client.PostFormAsync(customersUrl, "/PIM/Catalog/AddCustomers", new() { ["EntityId"] = catalogId, ["Ids[0]"] = customers[0], ["Ids[1]"] = customers[1] }),
            await client.PostFormAsync(customersUrl, $"/PIM/Catalog/DeleteCustomer?id={catalogId}&customerId={customers[0]}", new()),
            await client.PostFormAsync(customersUrl, "/PIM/Catalog/AddProductVariants", new() { ["EntityId"] = catalogId, ["Ids[0]"] = variants[0], ["Ids[1]"] = variants[1] }),
            await client.PostFormAsync(customersUrl, $"/PIM/Catalog/DeleteProductVariant?id={catalogId}&productVariantId={variants[0]}", new())
        };

        Assert.All(responses, x => Assert.Equal(HttpStatusCode.Redirect, x.StatusCode));
        var overview = await client.GetStringAsync($"/PIM/Catalog/Overview?id={catalogId}");
        // These are substring checks on the page, so they rely on the random ids not occurring
        // inside one another or elsewhere in the markup.
        Assert.DoesNotContain(customers[0], overview);
        Assert.Contains(customers[1], overview);
        Assert.DoesNotContain(variants[0], overview);
        Assert.Contains(variants[1], overview);
    }

    [Fact]
    public async Task Category_is_added_shown_on_its_overview_and_deleted()
    {
        var client = await factory.SignedInClientAsync();
        var friendlyId = "CG-" + Guid.NewGuid().ToString("N")[..8];

        var added = await client.PostFormAsync("/PIM/Category/Add", "/PIM/Category/Add", new() { ["FriendlyId"] = friendlyId, ["Name"] = "Screen category", ["ExternalId"] = "ext-screen" });
        // The Location of the add redirect is the new category's overview url, and its last path
        // segment is taken as the category id for the delete.
        var overviewUrl = added.Headers.Location!.ToString();
        var overview = await client.GetStringAsync(overviewUrl);
        var deleted = await client.PostFormAsync(overviewUrl, $"/PIM/Category/Delete?id={overviewUrl.Split('/').Last()}", new());

        Assert.Contains($"{friendlyId} - Screen category", overview);
        Assert.Contains("ext-screen", overview);
        Assert.Equal(HttpStatusCode.Redirect, deleted.StatusCode);
        // Once deleted, the same overview url answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(overviewUrl)).StatusCode);
    }

    [Fact]
    public async Task Category_products_are_linked_and_unlinked_but_a_system_link_stays()
    {
        // Two manual products with no category, and one product of source System that is already
        // in the category.
        var categoryId = await AddCategoryAsync(Tenant, "Linked");
        var products = new[] { await AddProductAsync(DataEntrySource.Manual, null), await AddProductAsync(DataEntrySource.Manual, null) };
        var systemProduct = await AddProductAsync(DataEntrySource.System, categoryId);
        var client = await factory.SignedInClientAsync();
        var productsUrl = $"/PIM/Category/Products?id={categoryId}";

        var linked = await client.PostFormAsync(productsUrl, "/PIM/Category/AddProducts", new() { ["EntityId"] = categoryId, ["Ids[0]"] = products[0], ["Ids[1]"] = products[1] });
        var unlinked = await client.PostFormAsync(productsUrl, $"/PIM/Category/DeleteProduct?id={categoryId}&productId={products[0]}", new());
        // Unlinking the System product is refused with a page holding the ERP message, and the
        // product is still listed afterwards.
        var refused = await client.PostFormAsync(productsUrl, $"/PIM/Category/DeleteProduct?id={categoryId}&productId={systemProduct}", new());

        Assert.Equal(HttpStatusCode.Redirect, linked.StatusCode);
        Assert.Equal(HttpStatusCode.Redirect, unlinked.StatusCode);
        Assert.Contains("Relation handled by ERP", await refused.Content.ReadAsStringAsync());
        var page = await client.GetStringAsync(productsUrl);
        Assert.DoesNotContain(products[0], page);
        Assert.Contains(products[1], page);
        Assert.Contains(systemProduct, page);
    }

    [Fact]
    public async Task SearchMinified_answers_the_tenants_live_categories_matching_the_query()
    {
        // Three categories share the token: a live one in the test tenant whose name has the token
        // upper-cased, one in the test tenant that is deleted below, and one in another tenant;
        // only the first may come back, so the lower-case query must match regardless of case,
        // unless the token happens to be all digits.
        var token = Guid.NewGuid().ToString("N")[..8];
        var categoryId = await AddCategoryAsync(Tenant, "Search " + token.ToUpper());
        var deletedId = await AddCategoryAsync(Tenant, "Search " + token);
        await AddCategoryAsync("FGTEST_PelveTix_Tenant_FlowerGrower", "Search " + token);
        var categoryService = factory.Get<ICategoryService>(out var scope);
        using (scope)
        {
            await categoryService.DeleteAsync(deletedId, Tenant);
        }
        var client = await factory.SignedInClientAsync();

        // The query travels in the url; the body is an empty JSON string.
        var response = await client.PostAsync($"/Pim/Category/SearchMinified?searchQuery={token}", new StringContent("", Encoding.UTF8, "application/json"));

        // Exactly one element must come back; its id and displayId are both the added id, which
        // AddCategoryAsync also used as the FriendlyId.
        var item = Assert.Single(JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.EnumerateArray());
        Assert.Equal(categoryId, item.GetProperty("id").GetString());
        Assert.Equal(categoryId, item.GetProperty("displayId").GetString());
        Assert.Equal("Search " + token.ToUpper(), item.GetProperty("name").GetString());
    }

    /// <summary>Adds a row through a service under a new id, used as its FriendlyId too.</summary>
    private async Task<string> AddAsync<TService>(string prefix, Func<TService, string, Task<ServerResponse>> add)
    {
        var id = prefix + "-" + Guid.NewGuid().ToString("N")[..8];
        var service = factory.Get<TService>(out var scope);
        using (scope)
        {
            // An add with errors stops the test here, so the helper never returns an id with no
            // row behind it.
            Assert.Empty((await add(service, id)).Errors);
        }
        return id;
    }

    private Task<string> AddCategoryAsync(string tenantId, string name) =>
        AddAsync<ICategoryService>("CG", (s, id) => s.AddAsync(new CategoryAddModel { CategoryId = id, FriendlyId = id, Name = name }, tenantId));

    private Task<string> AddCustomerAsync() =>
        AddAsync<ICustomerService>("CU", (s, id) => s.AddAsync(new CustomerAddModel { CustomerId = id, FriendlyId = id, Name = id }, Tenant));

    /// <summary>
    /// A null categoryId leaves the product without a category; the DataEntrySource decides whether
    /// the screen may unlink it, as the category test shows.
    /// </summary>
    private Task<string> AddProductAsync(DataEntrySource source, string? categoryId) =>
        AddAsync<IProductService>("PR", (s, id) => s.AddAsync(new ProductAddModel { ProductId = id, FriendlyId = id, Name = id, DataEntrySource = source, CategoryId = categoryId }, Tenant));

    private Task<string> AddVariantAsync(string productId) =>
        AddAsync<IProductVariantService>("PV", (s, id) => s.AddAsync(new ProductVariantAddModel { ProductVariantId = id, FriendlyId = id, Name = id, ProductId = productId }, Tenant));

    /// <summary>
    /// Adds an export template straight to storage, bound to the given export service id as its
    /// EntityId with an empty property list, and returns the new Guid id.
    /// </summary>
    private string AddTemplate(string exportServiceId)
    {
        var storage = factory.Get<IStorage>(out var scope);
        using (scope)
        {
            var template = new ExportTemplate { ExportTemplateId = Guid.NewGuid().ToString("N"), TenantId = Tenant, EntityId = exportServiceId, Name = exportServiceId, PropertiesReadableJson = "[]" };
            storage.ExportTemplates.Add(template);
            storage.SaveChanges();
            return template.ExportTemplateId;
        }
    }

    /// <summary>
    /// The query runs inside the scope and must return a materialized value, because the storage is
    /// disposed once it returns.
    /// </summary>
    private T Read<T>(Func<IPIMStorage, T> query)
    {
        var storage = factory.Get<IPIMStorage>(out var scope);
        using (scope)
        {
            return query(storage);
        }
    }
}
