/*
 * Drives the product screens of the running program over HTTP as a signed-in user and checks the
 * returned HTML together with what ends up in the PIM database. Set-up goes through the program's
 * own services via Succeeds, which asserts the write had no errors, and links that no service adds
 * go straight to storage through Storage. Every id comes from NewId, so tests in the shared
 * database never collide and a search by token sees only that test's rows. Import tests build an
 * Excel workbook with ClosedXML, make sure a colour dropdown custom field exists, and upload the
 * file with the antiforgery token of the import page.
 */
using System.Net;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using PelveTix.Auth.Contract.Types;
using PelveTix.Base.Core.Data;
using PelveTix.Base.Core.Data.Entities;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.Catalog;
using PelveTix.PIM.Core.Models.Category;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.PIM.Core.Models.Vendor;
using PelveTix.PIM.Core.Services.Catalog;
using PelveTix.PIM.Core.Services.Category;
using PelveTix.PIM.Core.Services.Product;
using PelveTix.PIM.Core.Services.ProductVariant;
using PelveTix.PIM.Core.Services.ProductVariant.ValidationRules;
using PelveTix.PIM.Core.Services.Vendor;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Tests;

/// <summary>The product, product variant, start page and Excel import screens, as vg.admin uses them.</summary>
[Collection(nameof(PIMAppCollection))]
public class ProductScreenTests(PIMAppFactory factory)
{
    private const string Tenant = PIMAppFactory.TestTenant;
    /// <summary>
    /// A fixed id, so the custom field is created by the first import and reused by every later
    /// one.
    /// </summary>
    private const string ColorFieldId = "product-screen-tests-color";

    [Fact]
    public async Task List_searches_live_products_and_narrows_them_to_a_catalog()
    {
        // The token starts every product name of this test, so the search returns only these
        // products.
        var token = NewId();
        var inCatalog = await AddProductAsync(token + " in catalog");
        await AddProductAsync(token + " elsewhere");
        var deleted = await AddProductAsync(token + " deleted");
        await Succeeds<IProductService>(x => x.DeleteAsync(deleted, Tenant));
        var catalogId = NewId();
        await Succeeds<ICatalogService>(x => x.AddAsync(new CatalogAddModel { CatalogId = catalogId, FriendlyId = catalogId, Name = "Catalog " + token }, Tenant));
        var variantId = await AddVariantAsync(inCatalog);
        // The product joins the catalog only through its variant; the link row is written straight
        // to storage and saved.
        Storage(x => x.CatalogProductVariants.Add(new CatalogProductVariant { TenantId = Tenant, CatalogId = catalogId, ProductVariantId = variantId }));
        var client = await factory.SignedInClientAsync();

        var all = await client.GetStringAsync($"/PIM/Product/List?searchQuery={token}");
        var narrowed = await client.GetStringAsync($"/PIM/Product/List?searchQuery={token}&catalogId={catalogId}");

        // Two live products in alphabetical order; the deleted one must not be listed.
        Assert.Equal(new[] { token + " elsewhere", token + " in catalog" }, ListedNames(all, token));
        Assert.Equal(new[] { token + " in catalog" }, ListedNames(narrowed, token));
        // The narrowed list also shows the chosen catalog selected in its dropdown.
        Assert.Contains($"<option selected=\"selected\" value=\"{catalogId}\">", narrowed);
    }

    [Fact]
    public async Task Add_saves_the_category_chosen_in_NewCategoryId()
    {
        var categoryId = NewId();
        await Succeeds<ICategoryService>(x => x.AddAsync(new CategoryAddModel { CategoryId = categoryId, FriendlyId = categoryId, Name = "Roots" }, Tenant));
        var friendlyId = NewId();
        var client = await factory.SignedInClientAsync();

        // An empty ProductId marks a new product, and the category is sent as NewCategoryId.
        var response = await client.PostFormAsync("/PIM/Product/Add", "/PIM/Product/Add",
            ProductForm("", friendlyId, "Beetroot", categoryId, DateTime.MinValue.ToString()));

        // The product is found by its FriendlyId, since the program gives it its ProductId.
        var product = Storage(x => x.Products.Single(p => p.TenantId == Tenant && p.FriendlyId == friendlyId));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal($"/PIM/Product/Overview/{product.ProductId}", response.Headers.Location!.OriginalString);
        Assert.Equal(categoryId, product.CategoryId);
    }

    [Fact]
    public async Task Edit_saves_a_fresh_copy_and_refuses_a_stale_one_with_a_reload_link()
    {
        var productId = await AddProductAsync("Before edit");
        var editUrl = $"/PIM/Product/Edit/{productId}?returnurl=%2FPIM%2FProduct%2FList";
        var client = await factory.SignedInClientAsync();
        // Reads the ModifiedUtcDate from the hidden input of the edit form, the stamp a fresh save
        // must send back.
        var readModified = Regex.Match(await client.GetStringAsync(editUrl), "name=\"ModifiedUtcDate\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

        // Saved with the stamp just read, so this is the fresh copy.
        var saved = await client.PostFormAsync(editUrl, editUrl, ProductForm(productId, productId, "After edit", null, readModified));
        // An old stamp that matches no save, so this copy counts as stale.
        var stale = await client.PostFormAsync(editUrl, editUrl, ProductForm(productId, productId, "Stale edit", null, new DateTime(2000, 1, 1).ToString()));

        // The returnurl from the query decides where a good save redirects.
        Assert.Equal("/PIM/Product/List", saved.Headers.Location!.OriginalString);
        // The stale post is not redirected; the form comes back with the message and a Reload link
        // to the same edit URL.
        var page = await stale.Content.ReadAsStringAsync();
        Assert.Contains("Entity has been modified", page);
        Assert.Contains(ValidationMessages.EntityModifiedError, page);
        Assert.Contains($"href=\"{editUrl}\">Reload</a>", page);
        // The stale name never reached storage.
        Assert.Equal("After edit", Storage(x => x.Products.Single(p => p.ProductId == productId).Name));
    }

    [Fact]
    public async Task Overview_shows_the_variants_and_one_is_unlinked_from_the_variants_page()
    {
        var productId = await AddProductAsync("Parent");
        var variantId = await AddVariantAsync(productId, "Crate of twelve");
        var client = await factory.SignedInClientAsync();
        Assert.Contains("Crate of twelve", await client.GetStringAsync($"/PIM/Product/Overview/{productId}"));

        // Posts the variant id to DeleteProductVariant, with the variants page as the first path;
        // the response must redirect back to that page.
        var response = await client.PostFormAsync($"/PIM/Product/ProductVariants/{productId}", $"/PIM/Product/DeleteProductVariant/{productId}",
            new Dictionary<string, string> { ["productVariantId"] = variantId });

        Assert.Equal($"/PIM/Product/ProductVariants/{productId}", response.Headers.Location!.OriginalString);
        Assert.DoesNotContain("Crate of twelve", await client.GetStringAsync($"/PIM/Product/Overview/{productId}"));
        // Unlinking keeps the variant and only sets its ProductId to null, which is why it drops
        // off the product overview.
        Assert.Null(Storage(x => x.ProductVariants.Single(v => v.ProductVariantId == variantId).ProductId));
    }

    [Fact]
    public async Task Delete_takes_the_product_off_its_overview()
    {
        var productId = await AddProductAsync("To delete");
        var client = await factory.SignedInClientAsync();

        var response = await client.PostFormAsync($"/PIM/Product/Overview/{productId}", $"/PIM/Product/Delete/{productId}", new Dictionary<string, string>());

        Assert.Equal("/PIM/Product/List", response.Headers.Location!.OriginalString);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/PIM/Product/Overview/{productId}")).StatusCode);
    }

    [Fact]
    public async Task Variant_add_refuses_an_unknown_product_and_its_overview_shows_its_vendors()
    {
        var productId = await AddProductAsync("Variant parent");
        var friendlyId = NewId();
        var client = await factory.SignedInClientAsync();
        // One form posted twice; only NewProductId changes between the posts.
        var form = new Dictionary<string, string>
        {
            ["DataEntrySource"] = "Manual", ["CustomFieldEntityId"] = "PIM_ProductVariant", ["FriendlyId"] = friendlyId, ["Name"] = "Box", ["NewProductId"] = "no-such-product"
        };

        var refused = await client.PostFormAsync("/PIM/ProductVariant/Add", "/PIM/ProductVariant/Add", form);
        form["NewProductId"] = productId;
        var added = await client.PostFormAsync("/PIM/ProductVariant/Add", "/PIM/ProductVariant/Add", form);

        // An unknown product is refused with the validator's message.
        Assert.Contains(ProductValidator.ProductNotExistErrorMessage, await refused.Content.ReadAsStringAsync());
        // Single also shows that the refused post saved no variant under this FriendlyId.
        var variant = Storage(x => x.ProductVariants.Single(v => v.TenantId == Tenant && v.FriendlyId == friendlyId));
        Assert.Equal(productId, variant.ProductId);
        var vendorId = NewId();
        // A vendor with a city in its address, linked to the variant directly in storage.
        await Succeeds<IVendorService>(x => x.AddAsync(new VendorAddModel { VendorId = vendorId, FriendlyId = vendorId, Name = "Vendor " + vendorId, Address = { City = "Skara" } }, Tenant));
        Storage(x => x.VendorProductVariants.Add(new VendorProductVariant { TenantId = Tenant, VendorId = vendorId, ProductVariantId = variant.ProductVariantId }));
        // The add redirected to the new variant's overview, which must list the vendor link and
        // its city.
        var overview = await client.GetStringAsync(added.Headers.Location!.OriginalString);
        Assert.Contains($"Vendor {vendorId}</a>", overview);
        Assert.Contains("Skara", overview);
    }

    [Fact]
    public async Task Start_page_counts_the_tenants_live_products_and_links_to_their_list()
    {
        var client = await factory.SignedInClientAsync();
        // The count is read before as well as after, since other tests add products to the shared
        // database.
        var before = ProductCount(await client.GetStringAsync("/PIM/Overview/Index"));
        await AddProductAsync("Counted");
        // Only the first product added here may raise the count: one belongs to another tenant and
        // one is deleted, so the difference must be exactly 1.
        await AddProductAsync("Other tenant", "FGTEST_PelveTix_Tenant_FlowerGrower");
        var deleted = await AddProductAsync("Deleted");
        await Succeeds<IProductService>(x => x.DeleteAsync(deleted, Tenant));

        var page = await client.GetStringAsync("/PIM/Overview/Index");

        Assert.Equal(before + 1, ProductCount(page));
        // Each list of the start page must be linked.
        foreach (var list in new[] { "Customer", "Vendor", "Catalog", "Category", "Product", "ProductVariant" })
        {
            Assert.Contains($"href=\"/PIM/{list}/List\"", page);
        }
    }

    [Fact]
    public async Task Import_of_a_good_sheet_updates_name_description_and_custom_dropdown()
    {
        var productId = await AddProductAsync("Before import");

        // One data row: id, name, description and colour.
        var page = await ImportAsync(new[] { productId, "Imported name", "Imported text", "Green" });

        // The page reports one imported row, and the name and description are stored on the
        // product.
        Assert.Contains("1 rows imported", page);
        var product = Storage(x => x.Products.Single(p => p.ProductId == productId));
        Assert.Equal(("Imported name", "Imported text"), (product.Name, product.Description));
        var baseStorage = factory.Get<IStorage>(out var scope);
        using (scope)
        {
            // Custom values live in base storage, keyed by entity id and custom field id.
            Assert.Equal("Green", baseStorage.CustomFieldValues.Single(x => x.EntityId == productId && x.CustomFieldId == ColorFieldId).StringValue);
        }
    }

    [Fact]
    public async Task Import_of_a_bad_sheet_lists_every_error_with_its_cell_and_changes_nothing()
    {
        var first = await AddProductAsync("Unchanged one");
        var second = await AddProductAsync("Unchanged two");

        // Sheet rows counting the header as row 1: row 2 is valid, row 3 names an unknown product,
        // row 4 repeats the id of row 2, and row 5 has a colour outside the options.
        var page = await ImportAsync(
            new[] { first, "Changed", "", "Red" },
            new[] { "no-such-product", "Ghost", "", "Red" },
            new[] { first, "Changed again", "", "Red" },
            new[] { second, "Changed", "", "Purple" });

        // A3: column A holds the id and the unknown product sits in sheet row 3.
        Assert.Matches("<td>ProductNotFound</td><td>[^<]*</td><td>A3</td>", page);
        Assert.Matches("<td>DuplicateProductId</td><td>[^<]*</td><td>A4</td>", page);
        // D5: column D holds the colour, and Purple is neither Red nor Green.
        Assert.Matches("<td>InvalidDropDownValue</td><td>[^<]*</td><td>D5</td>", page);
        // Even the valid first row is not applied, so a sheet with any error changes nothing.
        Assert.Equal(new[] { "Unchanged one", "Unchanged two" },
            Storage(x => x.Products.Where(p => p.ProductId == first || p.ProductId == second).OrderBy(p => p.Name).Select(p => p.Name).ToArray()));
    }

    [Fact]
    public async Task Import_of_a_file_that_is_no_workbook_answers_with_the_invalid_file_message()
    {
        // Semicolon-separated text bytes under a .csv name, which are not an xlsx workbook.
        var page = await UploadAsync("product_internal_id;product_internal_name\nP1;Name\n"u8.ToArray(), "products.csv");

        Assert.Contains("<td>InvalidFile</td>", page);
    }

    /// <summary>
    /// "T" plus the first 12 hex digits of a new Guid; the id holds no regex characters, which
    /// ListedNames relies on.
    /// </summary>
    private static string NewId() => "T" + Guid.NewGuid().ToString("N")[..12];

    /// <summary>
    /// The product form's field names; a null categoryId is sent as an empty NewCategoryId.
    /// </summary>
    private static Dictionary<string, string> ProductForm(string productId, string friendlyId, string name, string categoryId, string modifiedUtcDate) => new()
    {
        ["ProductId"] = productId, ["DataEntrySource"] = "Manual", ["CustomFieldEntityId"] = "PIM_Product", ["ModifiedUtcDate"] = modifiedUtcDate,
        ["FriendlyId"] = friendlyId, ["Name"] = name, ["Description"] = "", ["NewCategoryId"] = categoryId ?? ""
    };

    /// <summary>
    /// Captures link texts that start with the token, in page order; the token goes into the
    /// pattern as it is.
    /// </summary>
    private static string[] ListedNames(string page, string token) =>
        Regex.Matches(page, $"\">({token}[^<]*)</a>").Select(x => x.Groups[1].Value).ToArray();

    /// <summary>
    /// Singleline lets ".*?" cross lines, and as a lazy match it stops at the first count after the
    /// Products heading.
    /// </summary>
    private static int ProductCount(string page) =>
        int.Parse(Regex.Match(page, "<h5>Products</h5>.*?overview-count\">(\\d+)<", RegexOptions.Singleline).Groups[1].Value);

    /// <summary>Uploads a sheet of the given rows under the header row, with the tenant's colour dropdown as its custom column.</summary>
    private async Task<string> ImportAsync(params string[][] rows)
    {
        var baseStorage = factory.Get<IStorage>(out var scope);
        using (scope)
        {
            // Added only when missing, so the field exists once per database.
            if (baseStorage.CustomFields.Find(ColorFieldId) == null)
            {
                // A string dropdown on the product entity with the options Red and Green; its key
                // matches the fourth header column.
                baseStorage.CustomFields.Add(new CustomField
                {
                    CustomFieldId = ColorFieldId, TenantId = Tenant, Title = "Colour", FieldKey = "product_color",
                    CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityProductDefinition.CustomFieldEntityDefinitionId,
                    DataType = CustomFieldDataType.String, FieldType = CustomFieldType.DropDown, OptionValuesJson = "[\"Red\",\"Green\"]"
                });
                baseStorage.SaveChanges();
            }
        }

        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet("Products");
        // The header row goes first, so data row n ends up in sheet row n+1.
        var lines = rows.Prepend(new[] { "product_internal_id", "product_internal_name", "product_internal_description", "product_color" }).ToArray();
        for (var row = 0; row < lines.Length; row++)
        {
            for (var column = 0; column < lines[row].Length; column++)
            {
                // ClosedXML numbers rows and columns from 1, hence the +1 on both.
                sheet.Cell(row + 1, column + 1).Value = lines[row][column];
            }
        }
        using var stream = new MemoryStream();
        // The workbook is written to memory and uploaded under an xlsx name.
        workbook.SaveAs(stream);
        return await UploadAsync(stream.ToArray(), "products.xlsx");
    }

    private async Task<string> UploadAsync(byte[] file, string fileName)
    {
        var client = await factory.SignedInClientAsync();
        // The antiforgery token read from the import page goes as a form field next to the file,
        // which is sent under the name "file".
        var content = new MultipartFormDataContent
        {
            { new StringContent(await client.AntiforgeryTokenAsync("/PIM/Product/Import")), "__RequestVerificationToken" },
            { new ByteArrayContent(file), "file", fileName }
        };
        var response = await client.PostAsync("/PIM/Product/Import", content);
        // The import answers 200 with a result page on success and on errors alike, so callers
        // check the HTML.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Adds through the product service and returns the new id, which is also the FriendlyId;
    /// another tenant can be passed.
    /// </summary>
    private async Task<string> AddProductAsync(string name, string tenantId = Tenant)
    {
        var id = NewId();
        await Succeeds<IProductService>(x => x.AddAsync(new ProductAddModel { ProductId = id, FriendlyId = id, Name = name }, tenantId));
        return id;
    }

    /// <summary>
    /// Adds a variant under the given product for the test tenant and returns its id.
    /// </summary>
    private async Task<string> AddVariantAsync(string productId, string name = "Variant")
    {
        var id = NewId();
        await Succeeds<IProductVariantService>(x => x.AddAsync(new ProductVariantAddModel { ProductVariantId = id, FriendlyId = id, Name = name, ProductId = productId }, Tenant));
        return id;
    }

    /// <summary>Runs a write of a service of the started program and checks that it succeeded.</summary>
    private async Task Succeeds<TService>(Func<TService, Task<ServerResponse>> write)
    {
        var service = factory.Get<TService>(out var scope);
        using (scope)
        {
            // A ServerResponse with an empty Errors list counts as success.
            Assert.Empty((await write(service)).Errors);
        }
    }

    /// <summary>Reads the PIM database, or adds rows (saved) that no service adds, such as links.</summary>
    private T Storage<T>(Func<IPIMStorage, T> use)
    {
        var storage = factory.Get<IPIMStorage>(out var scope);
        using (scope)
        {
            var result = use(storage);
            // Saved after every use, so rows added by the delegate are stored before the scope is
            // disposed; a plain read makes this save a no-op.
            storage.SaveChanges();
            return result;
        }
    }
}
