/*
 * Walks every allowed tenant, reads the name of the tenant's test data from its setting, and asks
 * TestableDataHandler to load that data. A null result is logged and that tenant is skipped. For
 * the single tenant that matches FeedClientTenantId, the loaded data also supplies the customer
 * for whom a basic-auth feed client is created.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PelveTix.Base.Core.Data;
using PelveTix.Base.Core.Data.Entities;
using PelveTix.PIM.Core.Configuration;
using PelveTix.PIM.Core.Data.TestableData;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Core.Services;

namespace PelveTix.PIM.Core.Data.DataImporters.DemoTest
{
    /// <summary>
    /// Loads each tenant's test data, chosen by the tenant's TestableDataName setting; a tenant
    /// whose setting names no test data gets none. The VegetableGrower test tenant also gets an API
    /// client of the export feed, speaking for one of its test customers.
    /// </summary>
    public class PIMTestDataSetup : IDemoTestDataSetup
    {
        /// <summary>
        /// AddFeedClient matches existing clients by this user name alone, across all tenants.
        /// </summary>
        public const string FeedClientUserName = "vg.feed";
        public const string FeedClientPassword = "vg-feed-test";
        /// <summary>
        /// The same tenant id string that PIMAuthInMemoryTestData gives its first admin.
        /// </summary>
        private const string FeedClientTenantId = "VGTEST_PelveTix_Tenant_VegetableGrower";

        public void Setup(IServiceProvider serviceProvider)
        {
            var settingService = serviceProvider.GetRequiredService<SharedSettingService>();
            var testableDataHandler = serviceProvider.GetRequiredService<TestableDataHandler>();
            var logger = serviceProvider.GetRequiredService<ILogger<PIMTestDataSetup>>();
            foreach (var tenantId in serviceProvider.GetRequiredService<IAllowedTenantService>().GetAllowedTenantIds())
            {
                var testableDataName = settingService.GetValue<string>(PIMSettingsDefinition.TestData.TestableDataName.Key, tenantId);
                var tenantData = testableDataHandler.Load(testableDataName, tenantId);
                if (tenantData == null)
                {
                    logger.LogInformation("No test data named '{TestableDataName}' for tenant {TenantId}", testableDataName, tenantId);
                }
                else if (tenantId == FeedClientTenantId)
                {
                    // The client speaks for the customer of the first customer-catalog link in the
                    // loaded data, stored as the client's EntityId.
                    AddFeedClient(serviceProvider.GetRequiredService<IStorage>(), tenantId, tenantData.CustomerCatalogs.First().CustomerId);
                }
            }
        }

        private static void AddFeedClient(IStorage storage, string tenantId, string customerId)
        {
            // Returns before any write when the user name is already taken, so a rerun adds no
            // second client and SaveChanges runs only after an add.
            if (storage.BasicAuthTenantClients.Any(x => x.UserName == FeedClientUserName)) return;

            storage.BasicAuthTenantClients.Add(new BasicAuthTenantClient { UserName = FeedClientUserName, Password = FeedClientPassword, TenantId = tenantId, EntityId = customerId });
            storage.SaveChanges();
        }
    }
}
