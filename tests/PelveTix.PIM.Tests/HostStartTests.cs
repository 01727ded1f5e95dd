/*
 * Starts the PIM program once through the shared PIMAppFactory and checks its start-up behaviour
 * and its edges: sign-in errors and the tenant theme, redirects into the PIM area, the test, demo
 * and cleanup data, a feed read over basic auth, setting defaults and the sample job. Each test
 * takes its services from a scope of its own through factory.Get and disposes that scope when it
 * is done. The database is shared by every test of the collection, so assertions filter by tenant,
 * compare subsets or sets, or compare counts taken before and after. Rows and StoredData turn
 * stored rows and testable data into text sets that can be compared by value.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using Cronos;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PelveTix.Base.Core.Data;
using PelveTix.PIM.Core.Configuration;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.DataImporters.DemoTest;
using PelveTix.PIM.Core.Data.DataImporters.Foundation;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Data.InMemory;
using PelveTix.PIM.Core.Data.TestableData;
using PelveTix.PIM.Core.Models.API;
using PelveTix.PIM.Server.Code.ExportTemplates;
using PelveTix.PIM.Server.Code.Settings;
using PelveTix.PIM.Server.Jobs;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Server.Configuration;
using PelveTix.Shared.Server.Jobs;

namespace PelveTix.PIM.Tests;

/// <summary>
/// Joins the collection that shares one PIMAppFactory, so xUnit starts the program and its SQLite
/// files once for every class in it and does not run those classes in parallel.
/// </summary>
[Collection(nameof(PIMAppCollection))]
public class HostStartTests(PIMAppFactory factory)
{
    /// <summary>
    /// A second tenant; the test data loaded for TestTenant must not show up among the rows stored
    /// under it.
    /// </summary>
    private const string FlowerGrowerTenant = "FGTEST_PelveTix_Tenant_FlowerGrower";

    /// <summary>
    /// Both cases sign in as the same user and differ only in the password; the login page must
    /// answer 200 and show the matching message.
    /// </summary>
    [Theory]
    [InlineData("wrong-password", "Wrong user name or password")]
    [InlineData("", "User name and password are required")]
    public async Task Sign_in_with_a_wrong_or_empty_password_shows_the_error_on_the_login_page(string password, string error)
    {
        // Redirects are not followed, so a sign-in that succeeded would come back as a redirect
        // and fail the 200 check instead of landing on another page.
        var client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var response = await client.PostFormAsync("/Account/Login", "/Account/Login",
            new Dictionary<string, string> { ["userName"] = "vg.admin", ["password"] = password });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(error, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Signed_in_user_sees_the_tenant_theme_and_their_tenant_claim()
    {
        // The client is already signed in, so the login page shows the tenant's name and colour
        // and lists the user's claims, where tid must equal TestTenant.
        var client = await factory.SignedInClientAsync();
        var page = await client.GetStringAsync("/Account/Login");

        Assert.Contains("<div class=\"system-name\">Vegetable Grower Test Company</div>", page);
        Assert.Contains("background-color: #61A325", page);
        Assert.Contains($"<span class=\"claim-type\">tid</span>: <span class=\"claim-value\">{PIMAppFactory.TestTenant}</span>", page);
    }

    /// <summary>
    /// "/" redirects straight to the PIM overview; the Test path sends an anonymous user to the
    /// login page with a ReturnUrl pointing at the PIM overview, so both end up in the PIM area.
    /// </summary>
    [Theory]
    [InlineData("/", "/PIM/Overview/Index")]
    [InlineData("/Test/Overview/Index", "/Account/Login?ReturnUrl=%2FPIM%2FOverview%2FIndex")]
    public async Task Start_page_and_test_paths_lead_to_the_pim_area(string path, string location)
    {
        var client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var response = await client.GetAsync(path);

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // EndsWith accepts the Location header whether it is absolute or relative.
        Assert.EndsWith(location, response.Headers.Location!.OriginalString);
    }

    [Fact]
    public void Test_data_is_loaded_for_the_tenant_whose_setting_names_it_and_not_for_another()
    {
        // Init loads the testable data into TenantData for the tenant passed in; the storage comes
        // from the same scope as testableData.
        var testableData = factory.Get<ITestableData>(out var scope);
        using (scope)
        {
            var storage = scope.ServiceProvider.GetRequiredService<IPIMStorage>();
            testableData.Init(PIMAppFactory.TestTenant);

            // Assert.Subset takes the superset first: every row and link of the test data must be
            // stored for TestTenant, while rows that other tests added are allowed.
            Assert.Subset(Rows(StoredData(storage, PIMAppFactory.TestTenant)), Rows(testableData.TenantData));
            testableData.Init(FlowerGrowerTenant);
            // The rows stored for the other tenant must have nothing in common with the testable
            // data that Init yields for it.
            Assert.Empty(Rows(StoredData(storage, FlowerGrowerTenant)).Intersect(Rows(testableData.TenantData)));
        }
    }

    [Fact]
    public void Demo_tenant_has_one_linked_demo_row_of_each_kind()
    {
        var storage = factory.Get<IPIMStorage>(out var scope);
        using (scope)
        {
            // Single fails when the demo tenant has no Demo customer or more than one, so this
            // also catches demo data that was added twice.
            var customer = storage.Customers.Single(x => x.TenantId == SharedAuthTestDataHelper.GetTenant_Demo().TenantId && x.DataEntrySource == DataEntrySource.Demo);
            // Every Single in the chain needs exactly one catalog for the customer, one variant in
            // that catalog, and further on exactly one vendor for the variant.
            var variant = customer.CustomersCatalogs.Single().Catalog.CatalogProductVariants.Single().ProductVariant;

            Assert.NotNull(customer.Address);
            // The variant and everything it reaches (its product, its category and its single
            // vendor) must carry DataEntrySource.Demo.
            Assert.All(new[] { variant.DataEntrySource, variant.Product.DataEntrySource, variant.Product.Category.DataEntrySource, variant.VendorProductVariants.Single().Vendor.DataEntrySource },
                x => Assert.Equal(DataEntrySource.Demo, x));
        }
    }

    [Fact]
    public async Task Feed_client_of_the_test_data_reads_the_categories_of_its_catalog()
    {
        var storage = factory.Get<IStorage>(out var scope);
        using (scope)
        {
            // The feed client is the basic auth client that PIMTestDataSetup creates, found by its
            // user name.
            var feedClient = storage.BasicAuthTenantClients.Single(x => x.UserName == PIMTestDataSetup.FeedClientUserName);
            // The client's EntityId is matched against CustomerId, so the feed reads the first
            // catalog linked to that customer.
            var catalogId = scope.ServiceProvider.GetRequiredService<IPIMStorage>().CustomerCatalogs.First(x => x.CustomerId == feedClient.EntityId).CatalogId;
            // The request targets the default category export template of TestTenant.
            var templateId = PIMFoundationDataInjector.GetDefaultExportTemplateId(PIMAppFactory.TestTenant, CategoryExportTemplateHelper.Id);
            var client = factory.CreateClient();
            // Basic credentials are "user:password" encoded as UTF-8 and then Base64, as the basic
            // scheme requires.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes($"{PIMTestDataSetup.FeedClientUserName}:{PIMTestDataSetup.FeedClientPassword}")));

            var response = await client.GetFromJsonAsync<SyncResponse>($"/api/pim/exporttemplate/{templateId}/catalog/{catalogId}/categories");

            // The catalog of the test data holds three categories, and the field spec of the
            // export must include the category name field.
            Assert.Equal(3, response!.TotalNumberOfItems);
            Assert.Contains(response.FieldSpec, x => x.FieldKey == ExportEntityIds.Category.Name);
        }
    }

    [Fact]
    public void Running_the_start_up_data_again_adds_nothing()
    {
        // Injector and setups get the services of this scope; the counts are read through the same
        // PIM and base storage.
        using var scope = factory.Services.CreateScope();
        var services = scope.ServiceProvider;
        var pim = services.GetRequiredService<IPIMStorage>();
        var baseStorage = services.GetRequiredService<IStorage>();
        // Twelve counts: ten PIM tables, then export templates and basic auth clients from base
        // storage.
        int[] Counts() => new[]
        {
            pim.Customers.Count(), pim.Vendors.Count(), pim.Addresses.Count(), pim.Catalogs.Count(), pim.Categories.Count(), pim.Products.Count(),
            pim.ProductVariants.Count(), pim.CustomerCatalogs.Count(), pim.CatalogProductVariants.Count(), pim.VendorProductVariants.Count(),
            baseStorage.ExportTemplates.Count(), baseStorage.BasicAuthTenantClients.Count()
        };
        // Foundation data first, then cleanup, demo and test data; each start-up setup runs
        // against the same service provider.
        void RunStartUpData()
        {
            new PIMFoundationDataInjector().Inject(services);
            new PIMGenericCleanupDataSetup().Setup(services);
            new PIMDemoDataSetup().Setup(services);
            new PIMTestDataSetup().Setup(services);
        }

        // The first run settles what other tests changed; the second must find everything in place.
        RunStartUpData();
        var counts = Counts();
        RunStartUpData();

        // Array equality is checked element by element, so a single table that grew on the second
        // run fails the test.
        Assert.Equal(counts, Counts());
    }

    [Fact]
    public void Cleanup_removes_only_the_addresses_no_customer_or_vendor_refers_to()
    {
        var storage = factory.Get<IPIMStorage>(out var scope);
        using (scope)
        {
            // A fixed id with no customer or vendor pointing at it.
            var orphanId = $"{PIMAppFactory.TestTenant}_PIM_PIM_Address_orphan";
            storage.Add(new Address(PIMAppFactory.TestTenant) { Id = orphanId, Name = "Left by Exterminate" });
            storage.SaveChanges();

            // Runs only the cleanup setup, against the scope that just saved the orphan.
            new PIMGenericCleanupDataSetup().Setup(scope.ServiceProvider);

            var addressIds = storage.Addresses.Where(x => x.TenantId == PIMAppFactory.TestTenant).Select(x => x.Id).ToList();
            // Gathers the AddressId of every customer and every vendor of the tenant; null ids are
            // dropped further on.
            var referredIds = storage.Customers.Where(x => x.TenantId == PIMAppFactory.TestTenant).Select(x => x.AddressId)
                .Concat(storage.Vendors.Where(x => x.TenantId == PIMAppFactory.TestTenant).Select(x => x.AddressId)).ToList();
            // Distinct because a customer and a vendor may share an address; ordering both sides
            // makes the comparison independent of query order. The check fails both when an orphan
            // is left and when an address still in use was removed.
            Assert.Equal(referredIds.Where(x => x != null).Distinct().Order(), addressIds.Order());
        }
    }

    /// <summary>
    /// The test tenant has its own value for the testable data name, while the unknown tenant falls
    /// back to the definition's default.
    /// </summary>
    [Theory]
    [InlineData(PIMAppFactory.TestTenant, "VegetableGrower")]
    [InlineData("UNKNOWN_Tenant", "")]
    public void Testable_data_name_is_read_back_per_tenant_with_the_default_for_others(string tenantId, string expected)
    {
        var settingService = factory.Get<SharedSettingService>(out var scope);
        using (scope)
        {
            // Reads the setting by its definition key for the given tenant.
            Assert.Equal(expected, settingService.GetValue<string>(PIMSettingsDefinition.TestData.TestableDataName.Key, tenantId));
        }
    }

    /// <summary>
    /// Without ErpSettings the definitions' defaults apply; with them, the mode and API domain from
    /// the settings file become the defaults.
    /// </summary>
    [Theory]
    [InlineData(null, null, "Disabled", "http://localhost")]
    [InlineData("Live", "https://erp.example", "Live", "https://erp.example")]
    public void Erp_defaults_come_from_the_settings_file_or_else_the_definitions(string mode, string apiDomain, string expectedMode, string expectedApiDomain)
    {
        // ErpSettings is left null when mode is null, which is the case without an ERP section.
        var appSettings = new PIMAppSettings { ErpSettings = mode == null ? null : new PIMErpSettings { Mode = mode, ApiDomain = apiDomain } };
        // Only these app settings are registered, in a provider of their own, so the defaults are
        // computed from them and not from the running program's settings.
        var defaults = new PIMSettingSetup().GetSharedSettingsWithDefaultObjectValue(new ServiceCollection().AddSingleton(appSettings).BuildServiceProvider()).ToList();

        Assert.Equal(expectedMode, defaults.Single(x => x.SharedSetting == PIMSettingsDefinition.Erp.ApiServiceMode).DefaultValue);
        Assert.Equal(expectedApiDomain, defaults.Single(x => x.SharedSetting == PIMSettingsDefinition.Erp.ApiDomain).DefaultValue);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Sample_job_is_scheduled_on_the_mail_cron_only_when_the_mail_task_is_enabled(bool taskEnabled)
    {
        // The job manager reads the cron expression when the job is added, so an unreadable one shows whether it was.
        var appSettings = new AppSettings { MailSettings = { TaskEnabled = taskEnabled, CronSchedulingExpression = "not a cron" } };
        // The running program's job manager, taken from the root provider.
        var jobManager = factory.Services.GetRequiredService<IJobManager>();

        var exception = Record.Exception(() => new PIMSampleJobScheduler().ScheduleJobs(appSettings, jobManager, null, null));

        // Enabled: the job is added and the unreadable cron throws CronFormatException. Disabled:
        // no exception, or any other kind, makes the check false.
        Assert.Equal(taskEnabled, exception is CronFormatException);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Sample_job_logs_the_favicon_path_at_debug_level_to_log4net_when_the_mail_task_is_enabled(bool taskEnabled)
    {
        // Keeps every logged event in memory so the test can read them back.
        var appender = new MemoryAppender();
        var logger = factory.Services.GetRequiredService<ILogger<PIMSampleJob>>();
        // The appender goes on the root of every log4net hierarchy, so it sees the event whichever
        // repository the program's logger writes to.
        foreach (var repository in log4net.LogManager.GetAllRepositories().OfType<Hierarchy>())
        {
            repository.Root.AddAppender(appender);
        }

        // Runs the job once with the mail task flag and a favicon path.
        new PIMSampleJob(new AppSettings { MailSettings = { TaskEnabled = taskEnabled }, FaviconUrl = "/favicon.ico" }, logger).Run();

        // Filters on the exact rendered text, so events that other code logs at the same time are
        // ignored.
        var lines = appender.GetEvents().Where(x => x.RenderedMessage == "Printing favicon path: /favicon.ico").ToList();
        // One event when the task is enabled and none otherwise; each event found must be at Debug
        // level.
        Assert.Equal(taskEnabled ? 1 : 0, lines.Count);
        Assert.All(lines, x => Assert.Equal(log4net.Core.Level.Debug, x.Level));
    }

    /// <summary>The rows and the links between them, as text.</summary>
    private static HashSet<string> Rows(TenantData data)
    {
        // One string per row, naming the row and what it links to (address, category, catalog or
        // variant), so data from different sources can be compared by value in a set.
        return data.Customers.Select(x => $"customer {x.CustomerId} at {x.Address?.Id}")
            .Concat(data.Vendors.Select(x => $"vendor {x.VendorId} at {x.Address?.Id}"))
            .Concat(data.Products.Select(x => $"product {x.ProductId} in {x.CategoryId}"))
            .Concat(data.CustomerCatalogs.Select(x => $"customer {x.CustomerId} has catalog {x.CatalogId}"))
            .Concat(data.CatalogProductVariants.Select(x => $"catalog {x.CatalogId} has {x.ProductVariantId}"))
            .Concat(data.VendorProductVariants.Select(x => $"vendor {x.VendorId} has {x.ProductVariantId}"))
            .ToHashSet();
    }

    /// <summary>
    /// Builds TenantData from one tenant's stored rows, filling only the lists that Rows reads.
    /// </summary>
    private static TenantData StoredData(IPIMStorage storage, string tenantId) => new()
    {
        Customers = storage.Customers.Where(x => x.TenantId == tenantId).ToList(),
        Vendors = storage.Vendors.Where(x => x.TenantId == tenantId).ToList(),
        Products = storage.Products.Where(x => x.TenantId == tenantId).ToList(),
        CustomerCatalogs = storage.CustomerCatalogs.Where(x => x.TenantId == tenantId).ToList(),
        CatalogProductVariants = storage.CatalogProductVariants.Where(x => x.TenantId == tenantId).ToList(),
        VendorProductVariants = storage.VendorProductVariants.Where(x => x.TenantId == tenantId).ToList()
    };
}
