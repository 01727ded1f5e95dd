using Microsoft.Extensions.DependencyInjection;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Core.Services;

namespace PelveTix.PIM.Core.Data.DataImporters.DemoTest
{
    /// <summary>
    /// Removes the addresses that no customer or vendor refers to: the tenant migration's
    /// Exterminate deletes customers and vendors but leaves their addresses.
    /// </summary>
    public class PIMGenericCleanupDataSetup : IDemoTestDataSetup
    {
        public void Setup(IServiceProvider serviceProvider)
        {
            var storage = serviceProvider.GetRequiredService<IPIMStorage>();
            foreach (var tenantId in serviceProvider.GetRequiredService<IAllowedTenantService>().GetAllowedTenantIds())
            {
                storage.Addresses.RemoveRange(storage.Addresses.Where(address => address.TenantId == tenantId
                    && !storage.Customers.Any(x => x.TenantId == tenantId && x.AddressId == address.Id)
                    && !storage.Vendors.Any(x => x.TenantId == tenantId && x.AddressId == address.Id)));
            }
            storage.SaveChanges();
        }
    }
}
