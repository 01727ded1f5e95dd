/*
 * Drives the customer and vendor web screens through an HTTP client from the shared app factory,
 * and seeds and checks rows directly through the core services and storage. Each test builds its
 * own ids from a fresh GUID slice, so tests that share the factory do not see each other's rows.
 * The Use and Read helpers each resolve one service from a new scope and dispose that scope when
 * the call ends, and Use also asserts the call returned no errors, so a failed seed stops the test
 * at the seed. The screens are checked by searching the rendered HTML for overview links, input
 * values and error text.
 */
using System.Net;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Models.Catalog;
using PelveTix.PIM.Core.Models.Customer;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.PIM.Core.Models.Vendor;
using PelveTix.PIM.Core.Services.Catalog;
using PelveTix.PIM.Core.Services.Customer;
using PelveTix.PIM.Core.Services.ProductVariant;
using PelveTix.PIM.Core.Services.Vendor;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Tests;

/// <summary>The customer and vendor screens, used by a signed-in vg.admin.</summary>
[Collection(nameof(PIMAppCollection))]
public class CustomerVendorScreenTests(PIMAppFactory factory)
{
    /// <summary>
    /// Every row is seeded under the factory's test tenant. The last test relies on a client signed
    /// in as fg.admin not reaching these rows.
    /// </summary>
    private const string Tenant = PIMAppFactory.TestTenant;

    [Fact]
    public async Task Customer_list_shows_the_live_customers_whose_name_or_id_the_search_finds()
    {
        // Eight hex characters of a new GUID make the name unique per run, for example "Green
        // 1a2b3c4d", so the search matches only this test's rows.
        var tag = Guid.NewGuid().ToString("N")[..8];
        var byName = await AddCustomerAsync("Green " + tag);
        // This customer has the same name as byName and is soft-deleted below, so the list has to
        // drop deleted rows even when the name matches.
        var deleted = await AddCustomerAsync("Green " + tag);
        var other = await AddCustomerAsync("Other");
        await Use<ICustomerService>(s => s.DeleteAsync(deleted, Tenant));
        var client = await factory.SignedInClientAsync();

        // The query is upper case with '+' for the space. A hit therefore shows that the search
        // ignores case, and "Other" can never match it by name.
        var page = await client.GetStringAsync($"/PIM/Customer/List?searchQuery=GREEN+{tag}");
        // Searching by the id of "Other" exercises the id side of the search.
        var byId = await client.GetStringAsync($"/PIM/Customer/List?searchQuery={other}");

        // A listed row is recognised by its "Overview/" + id link.
        Assert.Contains("Overview/" + byName, page);
        Assert.DoesNotContain("Overview/" + deleted, page);
        Assert.DoesNotContain("Overview/" + other, page);
        Assert.Contains("Overview/" + other, byId);
    }

    [Fact]
    public async Task Customer_search_finds_a_name_starting_with_A_ring_by_its_lower_and_upper_case_start()
    {
        var tag = Guid.NewGuid().ToString("N")[..8];
        // The name starts with Å and also holds ö, so the case-insensitive match has to handle
        // letters outside ASCII.
        var id = await AddCustomerAsync($"Åkerö {tag} Gård");
        var client = await factory.SignedInClientAsync();

        // Both the lower-case and the upper-case form of the start must find the same customer.
        foreach (var search in new[] { $"åkerö {tag}", $"ÅKERÖ {tag}" })
        {
            // Uri.EscapeDataString percent-encodes the letters as UTF-8, so the server receives
            // them unchanged.
            Assert.Contains("Overview/" + id, await client.GetStringAsync("/PIM/Customer/List?searchQuery=" + Uri.EscapeDataString(search)));
        }
    }

    [Fact]
    public async Task Added_customer_opens_on_its_overview_with_address_country_and_catalogs()
    {
        // Only the FriendlyId is posted. The server generates the CustomerId, which is read back
        // further down.
        var friendlyId = "CU-" + Guid.NewGuid().ToString("N")[..8];
        var client = await factory.SignedInClientAsync();

        // The dotted keys such as "Address.Street" bind to the properties of the model's nested
        // Address.
        var added = await client.PostFormAsync("/PIM/Customer/Add", "/PIM/Customer/Add", new()
        {
            ["FriendlyId"] = friendlyId, ["Name"] = "Fresh Market", ["Address.Street"] = "Storgata 1", ["Address.CountryCode"] = "NO", ["Address.EmailAddress"] = "a@b.no"
        });
        // The generated key is found by FriendlyId within the tenant.
        var customerId = Read(x => x.Customers.Single(c => c.FriendlyId == friendlyId && c.TenantId == Tenant)).CustomerId;
        var catalogId = "CA-" + Guid.NewGuid().ToString("N")[..8];
        await Use<ICatalogService>(s => s.AddAsync(new CatalogAddModel { CatalogId = catalogId, FriendlyId = catalogId, Name = catalogId }, Tenant));
        // The catalog link is written straight into storage, because the test only checks that the
        // overview renders it. SaveChanges returns a count, which Read passes through.
        Read(x => { x.CustomerCatalogs.Add(new CustomerCatalog { TenantId = Tenant, CustomerId = customerId, CatalogId = catalogId }); return x.SaveChanges(); });
        // The redirect is followed by hand from the Location header.
        var overview = await client.GetStringAsync(added.Headers.Location!.ToString());

        Assert.Equal($"/PIM/Customer/Overview/{customerId}", added.Headers.Location.ToString());
        Assert.Contains("Storgata 1", overview);
        // The posted country code "NO" must be shown as its name.
        Assert.Contains("Norway", overview);
        Assert.Contains("a@b.no", overview);
        Assert.Contains($"href=\"/PIM/Catalog/Overview/{catalogId}\"", overview);
    }

    /// <summary>
    /// The first case fails validation on the empty name. In the second case the name value only
    /// selects the taken FriendlyId below.
    /// </summary>
    [Theory]
    [InlineData("", "Name is required")]
    [InlineData("Taken", CommonErrors.IdNotUnique)]
    public async Task Refused_customer_shows_the_service_error_keeps_the_input_and_saves_nothing(string name, string error)
    {
        var taken = await AddCustomerAsync("Taken");
        // AddCustomerAsync uses its id as the FriendlyId as well, so reusing `taken` makes the add
        // fail the uniqueness check.
        var friendlyId = name == "" ? "CU-" + Guid.NewGuid().ToString("N")[..8] : taken;
        var client = await factory.SignedInClientAsync();

        var response = await client.PostFormAsync("/PIM/Customer/Add", "/PIM/Customer/Add", new()
        {
            ["FriendlyId"] = friendlyId, ["Name"] = name, ["Address.City"] = "Typed city"
        });
        var page = await response.Content.ReadAsStringAsync();

        // A refused add renders the form again with 200 instead of redirecting.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Matching ">error<" exactly once checks that the message is rendered as element text one
        // time only.
        Assert.Single(Regex.Matches(page, ">" + Regex.Escape(error) + "<"));
        Assert.Contains($"value=\"{friendlyId}\"", page);
        Assert.Contains("value=\"Typed city\"", page);
        // The expected count is 0 for the empty name, and 1 for the taken id, which is only the
        // customer that already existed, so nothing new was saved.
        Assert.Equal(name == "" ? 0 : 1, Read(x => x.Customers.Count(c => c.FriendlyId == friendlyId && c.TenantId == Tenant)));
    }

    [Fact]
    public async Task Customer_edit_is_saved_and_a_stale_copy_is_refused_with_a_reload_link()
    {
        // The organisation number is set so the edit form can be checked for prefilled values.
        var id = await AddCustomerAsync("Before", "ORG-1");
        var editUrl = $"/PIM/Customer/Edit?id={id}";
        var client = await factory.SignedInClientAsync();
        var form = await client.GetStringAsync(editUrl);
        // The regex reads the hidden concurrency stamp from the form. It matches only when the
        // name, type and value attributes appear in that order.
        var modified = Regex.Match(form, "name=\"ModifiedUtcDate\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        Dictionary<string, string> Fields(string date) => new() { ["CustomerId"] = id, ["FriendlyId"] = id, ["Name"] = "After", ["ModifiedUtcDate"] = date };

        // The stale post goes first. It changes nothing, so the stamp read from the form still
        // matches for the save that follows.
        var stale = await (await client.PostFormAsync(editUrl, "/PIM/Customer/Edit", Fields("2001-01-01 00:00:00"))).Content.ReadAsStringAsync();
        var saved = await client.PostFormAsync(editUrl, "/PIM/Customer/Edit", Fields(modified));

        Assert.Contains("value=\"ORG-1\"", form);
        Assert.Contains(ValidationMessages.EntityModifiedError, stale);
        // The stale page must offer a link back to the edit page so the user can reload.
        Assert.Contains($"href=\"/PIM/Customer/Edit/{id}\"", stale);
        // A successful save answers with a redirect.
        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
        Assert.Equal("After", Read(x => x.Customers.Single(c => c.CustomerId == id)).Name);
    }

    [Fact]
    public async Task Deleted_customer_leaves_the_list()
    {
        var id = await AddCustomerAsync("Leaving");
        var client = await factory.SignedInClientAsync();

        // Delete is posted with no fields and redirects to the list.
        var response = await client.PostFormAsync("/PIM/Customer/Add", $"/PIM/Customer/Delete?id={id}", new());

        Assert.Equal("/PIM/Customer/List", response.Headers.Location!.ToString());
        // The delete is soft: the row remains, with DeletedUtc set.
        Assert.NotNull(Read(x => x.Customers.Single(c => c.CustomerId == id)).DeletedUtc);
    }

    [Fact]
    public async Task Vendor_is_added_found_in_the_list_edited_and_deleted()
    {
        var friendlyId = "VE-" + Guid.NewGuid().ToString("N")[..8];
        var client = await factory.SignedInClientAsync();

        // "CI" is later expected to render as its country name on the overview.
        var added = await client.PostFormAsync("/PIM/Vendor/Add", "/PIM/Vendor/Add", new() { ["FriendlyId"] = friendlyId, ["Name"] = "Seed Supply", ["Address.CountryCode"] = "CI" });
        var vendor = Read(x => x.Vendors.Single(v => v.FriendlyId == friendlyId && v.TenantId == Tenant));
        var overview = await client.GetStringAsync(added.Headers.Location!.ToString());
        var list = await client.GetStringAsync($"/PIM/Vendor/List?searchQuery={friendlyId}");
        // The stamp is formatted to whole seconds, the same format as the stale date in the
        // customer edit test.
        var edited = await client.PostFormAsync("/PIM/Vendor/Add", "/PIM/Vendor/Edit", new()
        {
            ["VendorId"] = vendor.VendorId, ["FriendlyId"] = friendlyId, ["Name"] = "Seed Supply AS", ["ModifiedUtcDate"] = vendor.ModifiedUtc.ToString("yyyy-MM-dd HH:mm:ss")
        });
        var deleted = await client.PostFormAsync("/PIM/Vendor/Add", $"/PIM/Vendor/Delete?id={vendor.VendorId}", new());

        // The apostrophe in the name comes back HTML-encoded, so the expected text is encoded the
        // same way.
        Assert.Contains(HtmlEncoder.Default.Encode("Côte d'Ivoire"), overview);
        Assert.Contains($"/PIM/Vendor/Overview/{vendor.VendorId}", list);
        Assert.Equal(HttpStatusCode.Redirect, edited.StatusCode);
        Assert.Equal(HttpStatusCode.Redirect, deleted.StatusCode);
        // The vendor is read again in a new scope to see what the posts wrote.
        vendor = Read(x => x.Vendors.Single(v => v.VendorId == vendor.VendorId));
        Assert.Equal("Seed Supply AS", vendor.Name);
        Assert.NotNull(vendor.DeletedUtc);
    }

    [Fact]
    public async Task Vendor_variants_are_linked_unlinked_and_shown_on_the_overview()
    {
        var vendorId = await AddVendorAsync();
        var variants = new[] { await AddVariantAsync(), await AddVariantAsync(), await AddVariantAsync() };
        var client = await factory.SignedInClientAsync();
        var pageUrl = $"/PIM/Vendor/ProductVariants?id={vendorId}";

        // The indexed "Ids[n]" keys bind to a list, so one post links two variants.
        await client.PostFormAsync(pageUrl, "/PIM/Vendor/AddProductVariants", new() { ["EntityId"] = vendorId, ["Ids[0]"] = variants[0], ["Ids[1]"] = variants[1] });
        // The first variant is then unlinked, which leaves only variants[1] linked.
        await client.PostFormAsync(pageUrl, $"/PIM/Vendor/DeleteProductVariant?id={vendorId}&productVariantId={variants[0]}", new());
        var overview = await client.GetStringAsync($"/PIM/Vendor/Overview?id={vendorId}");
        var page = await client.GetStringAsync(pageUrl);

        Assert.Equal(new[] { variants[1] }, Read(x => x.VendorProductVariants.Where(l => l.VendorId == vendorId && l.TenantId == Tenant).Select(l => l.ProductVariantId).ToList()));
        Assert.Contains(variants[1], overview);
        Assert.DoesNotContain(variants[0], overview);
        // After the unlink, variants[0] shows up among the page's value attributes, as does
        // variants[2], which was never linked.
        Assert.Contains($"value=\"{variants[0]}\"", page);
        Assert.Contains($"value=\"{variants[2]}\"", page);
    }

    [Fact]
    public async Task Another_tenant_neither_sees_nor_changes_the_rows()
    {
        var customerId = await AddCustomerAsync("Hidden");
        var vendorId = await AddVendorAsync();
        var variantId = await AddVariantAsync();
        // This client signs in as another user, fg.admin, who must not reach the rows of the test
        // tenant.
        var client = await factory.SignedInClientAsync("fg.admin");

        var list = await client.GetStringAsync("/PIM/Customer/List");
        // Rows of another tenant answer 404 Not Found, not a forbidden status.
        var overview = await client.GetAsync($"/PIM/Vendor/Overview?id={vendorId}");
        var edit = await client.GetAsync($"/PIM/Customer/Edit?id={customerId}");
        // Neither of these posts may change anything, which the last two asserts confirm.
        await client.PostFormAsync("/PIM/Customer/Add", $"/PIM/Customer/Delete?id={customerId}", new());
        await client.PostFormAsync("/PIM/Vendor/Add", "/PIM/Vendor/AddProductVariants", new() { ["EntityId"] = vendorId, ["Ids[0]"] = variantId });

        Assert.DoesNotContain($"/PIM/Customer/Overview/{customerId}", list);
        Assert.Equal(HttpStatusCode.NotFound, overview.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, edit.StatusCode);
        Assert.Null(Read(x => x.Customers.Single(c => c.CustomerId == customerId)).DeletedUtc);
        Assert.False(Read(x => x.VendorProductVariants.Any(l => l.VendorId == vendorId)));
    }

    private async Task<string> AddCustomerAsync(string name, string? organizationNumber = null)
    {
        // The id also serves as the FriendlyId, so callers can search for it or reuse it as a
        // FriendlyId.
        var id = "CU-" + Guid.NewGuid().ToString("N")[..8];
        await Use<ICustomerService>(s => s.AddAsync(new CustomerAddModel { CustomerId = id, FriendlyId = id, Name = name, OrganizationNumber = organizationNumber }, Tenant));
        return id;
    }

    private async Task<string> AddVendorAsync()
    {
        var id = "VE-" + Guid.NewGuid().ToString("N")[..8];
        await Use<IVendorService>(s => s.AddAsync(new VendorAddModel { VendorId = id, FriendlyId = id, Name = id }, Tenant));
        return id;
    }

    private async Task<string> AddVariantAsync()
    {
        var id = "PV-" + Guid.NewGuid().ToString("N")[..8];
        // The last two arguments are a default cancellation token and false, which is the same
        // position EntityServiceTests passes as mustExist.
        await Use<IProductVariantService>(s => s.AddAsync(new ProductVariantAddModel { ProductVariantId = id, FriendlyId = id, Name = id }, Tenant, default, false));
        return id;
    }

    private async Task Use<TService>(Func<TService, Task<ServerResponse>> call)
    {
        // factory.Get hands back the scope that owns the service. Disposing it after the call ends
        // the service's lifetime.
        var service = factory.Get<TService>(out var scope);
        using (scope)
        {
            // Any error from a seeding call fails the test at once.
            Assert.Empty((await call(service)).Errors);
        }
    }

    private T Read<T>(Func<IPIMStorage, T> query)
    {
        // The query has to materialise its result (Single, Count, ToList) inside the delegate,
        // because the storage is disposed with the scope once this method returns.
        var storage = factory.Get<IPIMStorage>(out var scope);
        using (scope)
        {
            return query(storage);
        }
    }
}
