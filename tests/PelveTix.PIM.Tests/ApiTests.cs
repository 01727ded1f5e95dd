/*
 * Exercises the PIM feed HTTP endpoints through the shared test host, calling as the feed client
 * with basic auth and comparing each answer with what the test data holds. Expected values are
 * read through IPIMStorage inside a short scope by Read and FeedCustomerId. Client builds an
 * HttpClient that carries the basic header, and Url composes the catalog feed path. Tests that
 * need extra rows (a custom field, another client) add them through IStorage under ids built from
 * a new Guid, so reruns against the same data add new rows rather than clashing with old ones.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using Newtonsoft.Json;
using PelveTix.Base.Core.Data;
using PelveTix.Base.Core.Data.Entities;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.DataImporters.DemoTest;
using PelveTix.PIM.Core.Data.DataImporters.Foundation;
using PelveTix.PIM.Core.Models.API;
using PelveTix.PIM.Server.Code.ExportTemplates;
using PelveTix.Shared.Core.Models.ExportTemplate;

namespace PelveTix.PIM.Tests;

/// <summary>
/// The feed API as a customer client calls it: basic auth as the test data's feed client (vg.feed),
/// which speaks for a customer of the VegetableGrower tenant.
/// </summary>
[Collection(nameof(PIMAppCollection))]
public class ApiTests(PIMAppFactory factory)
{
    /// <summary>
    /// Every expected list below is filtered to this tenant, the one the feed client's customer
    /// belongs to.
    /// </summary>
    private const string Tenant = PIMAppFactory.TestTenant;

    [Fact]
    public async Task Vendorproducts_lists_each_vendor_variant_link_of_the_client_tenant()
    {
        // Called with no query, so the whole list is compared; both sides are sorted before
        // comparing, so order is not part of the check.
        var items = await Client().GetFromJsonAsync<List<VendorProductInformation>>("/api/pim/vendorproducts");

        // Each link becomes one string of vendor, variant, product and category ids joined by '|',
        // such as "V1|PV1|P1|C1", so the two lists compare as plain sorted strings; a null
        // category gives an empty segment on both sides.
        var expected = Read(pim => pim.VendorProductVariants.Where(x => x.ProductVariant.TenantId == Tenant)
            .Select(x => x.VendorId + "|" + x.ProductVariantId + "|" + x.ProductVariant.ProductId + "|" + x.ProductVariant.Product.CategoryId).ToList());
        // Without this guard, test data with no vendor links would pass, since an empty answer
        // would equal an empty expectation.
        Assert.NotEmpty(expected);
        Assert.Equal(expected.Order(), items.Select(x => $"{x.VendorId}|{x.ProductVariantId}|{x.ProductId}|{x.CategoryId}").Order());
    }

    [Fact]
    public async Task Vendorcategories_lists_the_distinct_categories_of_each_vendor_variants()
    {
        var items = await Client().GetFromJsonAsync<List<VendorCategories>>("/api/pim/vendorcategories");

        // Takes distinct vendor and category pairs, then groups them per vendor with sorted
        // category ids; variants without a category are dropped, so a vendor whose variants all
        // lack one must be absent from the answer rather than listed with no ids.
        var expected = Read(pim => pim.VendorProductVariants.Where(x => x.ProductVariant.TenantId == Tenant && x.ProductVariant.Product.CategoryId != null)
            .Select(x => new { x.VendorId, x.ProductVariant.Product.CategoryId }).Distinct().ToList())
            .GroupBy(x => x.VendorId).ToDictionary(x => x.Key, x => x.Select(y => y.CategoryId).Order().ToList());
        // ToDictionary throws if the API returns the same vendor twice, so each vendor must appear
        // once.
        Assert.Equal(expected, items.ToDictionary(x => x.VendorId, x => x.CategoryIds.Order().ToList()));
    }

    [Theory]
    [InlineData("categories")]
    [InlineData("products")]
    [InlineData("productvariants")]
    [InlineData("vendors")]
    public async Task Feed_serves_the_catalog_rows_by_page_and_after_the_tick(string feed)
    {
        // Builds the url and the expected ids in one scope. It starts from the catalog of the feed
        // client's customer and keeps its variants that are not soft-deleted. Per feed it then
        // takes the ids of the variants' categories, of their products, or of the variants
        // themselves. The vendors feed instead takes every live vendor of the tenant, served under
        // the tenant's default vendor template.
        var (url, expected) = Read(pim =>
        {
            var catalog = pim.CustomerCatalogs.First(x => x.CustomerId == FeedCustomerId()).Catalog;
            var variants = catalog.CatalogProductVariants.Select(x => x.ProductVariant).Where(x => x.DeletedUtc == null).ToList();
            return feed switch
            {
                "categories" => (Url(catalog.CategoryExportTemplateId, catalog.CatalogId, feed),
                    variants.Select(x => x.Product?.Category).Where(x => x?.DeletedUtc == null).Select(x => x?.CategoryId).ToList()),
                "products" => (Url(catalog.ProductExportTemplateId, catalog.CatalogId, feed),
                    variants.Select(x => x.Product).Where(x => x?.DeletedUtc == null).Select(x => x?.ProductId).ToList()),
                "productvariants" => (Url(catalog.ExportTemplateId, catalog.CatalogId, feed), variants.Select(x => x.ProductVariantId).ToList()),
                _ => ($"/api/pim/exporttemplate/{PIMFoundationDataInjector.GetDefaultExportTemplateId(Tenant, VendorExportTemplateHelper.Id)}/vendors",
                    pim.Vendors.Where(x => x.TenantId == Tenant && x.DeletedUtc == null).Select(x => x.VendorId).ToList())
            };
        });
        // The categories case lets a null category through, because x?.DeletedUtc is null for it,
        // so its null id is dropped here; Distinct is needed because variants share products and
        // categories, e.g. two variants of one product give that product id once.
        var ids = expected.Where(x => x != null).Distinct().Order().ToList();
        var client = Client();

        var all = await client.GetFromJsonAsync<SyncResponse>(url);
        Assert.Equal(ids, all.Items.Select(x => x.Id).Order());
        // The unpaged call must report every expected id as its total and "500" as its take, so it
        // passes only while a feed holds at most 500 rows.
        Assert.Equal((ids.Count, "500"), (all.TotalNumberOfItems, all.Take));
        // Every item lists its fields under the same keys, in the same order, as FieldSpec.
        Assert.All(all.Items, x => Assert.Equal(all.FieldSpec.Select(y => y.FieldKey), x.Fields.Select(y => y.FieldKey)));

        // page=2&take=2 must give the third and fourth items of the full answer, so pages count
        // from 1 and keep the unpaged order; with fewer than three rows both sides are empty.
        var secondPage = await client.GetFromJsonAsync<SyncResponse>(url + "?page=2&take=2");
        Assert.Equal(all.Items.Skip(2).Take(2).Select(x => x.Id), secondPage.Items.Select(x => x.Id));

        // With a highest tick of, say, 1000, asking from 999 must return exactly the items at 1000
        // and asking from 1000 returns nothing, so the feed keeps only rows whose tick is strictly
        // greater than latestModifiedTick.
        var highest = long.Parse(all.HighestResultModifiedTick);
        var later = await client.GetFromJsonAsync<SyncResponse>(url + $"?latestModifiedTick={highest - 1}");
        Assert.Equal(all.Items.Where(x => x.ModifiedTick == all.HighestResultModifiedTick).Select(x => x.Id), later.Items.Select(x => x.Id));
        Assert.Empty((await client.GetFromJsonAsync<SyncResponse>(url + $"?latestModifiedTick={highest}")).Items);
    }

    [Fact]
    public async Task Variant_feed_fields_hold_a_custom_field_value_under_its_field_key()
    {
        var customFieldId = "cf_" + Guid.NewGuid().ToString("N");
        var (url, variantId) = Read(pim =>
        {
            var catalog = pim.CustomerCatalogs.First(x => x.CustomerId == FeedCustomerId()).Catalog;
            return (Url(catalog.ExportTemplateId, catalog.CatalogId, "productvariants"), catalog.CatalogProductVariants.First(x => x.ProductVariant.DeletedUtc == null).ProductVariantId);
        });
        // Adds a custom field on PIM_ProductVariant whose settings give it the FieldKey "origin",
        // a value for one live variant of the client's catalog, and a new property list on the
        // tenant's default variant template (variant name, then the custom field); SaveChanges
        // runs before the scope ends, so the host sees the rows on the next call.
        var storage = factory.Get<IStorage>(out var scope);
        using (scope)
        {
            storage.CustomFields.Add(new CustomField { CustomFieldId = customFieldId, TenantId = Tenant, CustomFieldEntityId = "PIM_ProductVariant", Title = "Origin",
                AdditionalSettingsJson = "[{\"Key\":\"FieldKey\",\"JsonValue\":\"\\\"origin\\\"\",\"AssemblyQualifiedValueName\":\"System.String\"}]" });
            storage.CustomFieldValues.Add(new CustomFieldValue { CustomFieldId = customFieldId, EntityId = variantId, TenantId = Tenant, StringValue = "Skaraborg" });
            var template = storage.ExportTemplates.Find(PIMFoundationDataInjector.GetDefaultExportTemplateId(Tenant, ProductVariantExportTemplateHelper.Id));
            template.PropertiesReadableJson = JsonConvert.SerializeObject(new[]
            {
                new ExportTemplateJsonItem { Id = ProductVariantFieldKeyIds.ProductVariant.Name },
                new ExportTemplateJsonItem { Id = customFieldId, IsCustomField = true }
            });
            storage.SaveChanges();
        }

        var response = await Client().GetFromJsonAsync<SyncResponse>(url);

        // FieldSpec follows the template's order: the variant name first, then the custom field
        // under its FieldKey "origin", both typed "string".
        Assert.Equal(new[] { (ProductVariantFieldKeyIds.ProductVariant.Name, "string"), ("origin", "string") }, response.FieldSpec.Select(x => (x.FieldKey, x.DataType)));
        var fields = response.Items.Single(x => x.Id == variantId).Fields;
        // Index 1 is the custom field because of that order; only the variant that was given a
        // value holds "Skaraborg", and every other item holds null there.
        Assert.Equal(("origin", "Skaraborg"), (fields[1].FieldKey, fields[1].Value?.ToString()));
        Assert.All(response.Items.Where(x => x.Id != variantId), x => Assert.Null(x.Fields[1].Value));
    }

    [Theory]
    [InlineData("wrong password", "")]
    [InlineData("catalog not linked to the customer", "UserClient validation failed! Custom Catalog not found")]
    [InlineData("client customer of another tenant", "UserClient validation failed! Customer not found")]
    [InlineData("template of another entity", "")]
    [InlineData("vendor template of another tenant", "")]
    public async Task Feed_answers_404_for_a_refused_call(string call, string message)
    {
        // Reads three ids: the client customer's catalog, a catalog of the same tenant not linked
        // to that customer, and a customer of another tenant; each First throws if the data has no
        // such row.
        var (catalogId, otherCatalogId, otherCustomerId) = Read(pim =>
        {
            var customerId = FeedCustomerId();
            return (pim.CustomerCatalogs.First(x => x.CustomerId == customerId).CatalogId,
                pim.Catalogs.First(x => x.TenantId == Tenant && !x.CustomersCatalogs.Any(y => y.CustomerId == customerId)).CatalogId,
                pim.Customers.First(x => x.TenantId != Tenant).CustomerId);
        });
        var variantTemplateId = PIMFoundationDataInjector.GetDefaultExportTemplateId(Tenant, ProductVariantExportTemplateHelper.Id);
        var client = Client();
        // Each case changes one thing from a valid call: the password, the client's customer, the
        // catalog, the template's entity or the template's tenant.
        if (call == "wrong password")
        {
            client = Client("wrong");
        }
        else if (call == "client customer of another tenant")
        {
            // A new basic-auth client of this tenant that speaks for the other tenant's customer,
            // under a user name that is new each run.
            var userName = "stranger-" + Guid.NewGuid().ToString("N");
            var storage = factory.Get<IStorage>(out var scope);
            using (scope)
            {
                storage.BasicAuthTenantClients.Add(new BasicAuthTenantClient { UserName = userName, Password = "pw", TenantId = Tenant, EntityId = otherCustomerId });
                storage.SaveChanges();
            }
            client = Client("pw", userName);
        }
        // The default arm gives the valid url, so in the wrong password and foreign customer cases
        // only the client is what gets refused.
        var url = call switch
        {
            "catalog not linked to the customer" => Url(variantTemplateId, otherCatalogId, "productvariants"),
            "template of another entity" => Url(PIMFoundationDataInjector.GetDefaultExportTemplateId(Tenant, ProductExportTemplateHelper.Id), catalogId, "productvariants"),
            "vendor template of another tenant" => $"/api/pim/exporttemplate/{PIMFoundationDataInjector.GetDefaultExportTemplateId("DEMO_PelveTix_Tenant_Demo", VendorExportTemplateHelper.Id)}/vendors",
            _ => Url(variantTemplateId, catalogId, "productvariants")
        };

        var response = await client.GetAsync(url);

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        // StartsWith with an empty message always passes, so those cases check only the 404; the
        // others must begin with the given validation text.
        Assert.StartsWith(message, await response.Content.ReadAsStringAsync());
        if (call == "wrong password")
        {
            // The wrong password is refused with 404 on an endpoint that takes no template or
            // catalog too.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/pim/vendorproducts")).StatusCode);
        }
    }

    [Fact]
    public async Task SimplestBasicAuth_answers_user_pass_only()
    {
        // This sample endpoint accepts only user "user" with password "pass" and answers 401 to
        // anything else, unlike the feed endpoints above, which answer 404.
        var client = factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = Basic("user", "pass");
        Assert.Equal("Woho! Your'e in with basic auth!", await client.GetStringAsync("/api/custom/PIMSampleAuthApi/SimplestBasicAuth"));

        client.DefaultRequestHeaders.Authorization = Basic("user", "wrong");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/custom/PIMSampleAuthApi/SimplestBasicAuth")).StatusCode);
    }

    [Fact]
    public async Task OnlyOneClaimTypeTenantId_answers_the_signed_in_user_tenant_and_refuses_anonymous_calls()
    {
        // The signed-in client must get back the test tenant id, and a fresh client with no
        // sign-in gets 401.
        var client = await factory.SignedInClientAsync();
        Assert.Equal("TentantIdValue: " + Tenant, await client.GetStringAsync("/api/custom/PIMSampleAuthApi/OnlyOneClaimTypeTenantId"));

        Assert.Equal(HttpStatusCode.Unauthorized, (await factory.CreateClient().GetAsync("/api/custom/PIMSampleAuthApi/OnlyOneClaimTypeTenantId")).StatusCode);
    }

    private static string Url(string templateId, string catalogId, string feed) => $"/api/pim/exporttemplate/{templateId}/catalog/{catalogId}/{feed}";

    /// <summary>
    /// A standard basic auth header: the base64 of "userName:password" in UTF-8.
    /// </summary>
    private static AuthenticationHeaderValue Basic(string userName, string password) =>
        new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{userName}:{password}")));

    /// <summary>
    /// Uses the feed client's credentials by default; each call makes a new client, so changing its
    /// header affects only the test holding it.
    /// </summary>
    private HttpClient Client(string password = PIMTestDataSetup.FeedClientPassword, string userName = PIMTestDataSetup.FeedClientUserName)
    {
        var client = factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = Basic(userName, password);
        return client;
    }

    /// <summary>
    /// Single throws if the feed client's user name is missing or stored twice.
    /// </summary>
    private string FeedCustomerId()
    {
        var storage = factory.Get<IStorage>(out var scope);
        using (scope)
        {
            return storage.BasicAuthTenantClients.Single(x => x.UserName == PIMTestDataSetup.FeedClientUserName).EntityId;
        }
    }

    /// <summary>
    /// The query runs and returns before the scope is disposed, so it must produce a materialized
    /// value (a list, an entity, a tuple) rather than a lazy query.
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
