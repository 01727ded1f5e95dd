/*
 * Counts rows per entity kind for the start page and gives the view a list of title, controller
 * name and count.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PelveTix.Base.Server;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Definitions;

namespace PelveTix.PIM.Server.Areas.PIM.Controllers
{
    /// <summary>
    /// The start page: how many live rows of each kind the signed-in tenant has.
    /// </summary>
    [Area("PIM")]
    [Authorize(Policy = PIMCoreAppConfigDefinition.AdminPolicy)]
    public class OverviewController : Controller
    {
        private readonly IPIMStorage _storage;

        public OverviewController(IPIMStorage storage)
        {
            _storage = storage;
        }

        public IActionResult Index()
        {
            // The tenant comes from the signed-in user's claim; without that claim the
            // null-forgiving access throws.
            var tenantId = User.FindFirst(BaseStartup.TenantClaimType)!.Value;
            // Each Count is its own database query, so there are six per page load. The tenant
            // filter keeps other tenants out, and DeletedUtc == null leaves out rows that carry a
            // deletion time.
            return View(new List<(string Title, string Controller, int Count)>
            {
                ("Customers", "Customer", _storage.Customers.Count(x => x.TenantId == tenantId && x.DeletedUtc == null)),
                ("Vendors", "Vendor", _storage.Vendors.Count(x => x.TenantId == tenantId && x.DeletedUtc == null)),
                ("Catalogs", "Catalog", _storage.Catalogs.Count(x => x.TenantId == tenantId && x.DeletedUtc == null)),
                ("Categories", "Category", _storage.Categories.Count(x => x.TenantId == tenantId && x.DeletedUtc == null)),
                ("Products", "Product", _storage.Products.Count(x => x.TenantId == tenantId && x.DeletedUtc == null)),
                ("Product variants", "ProductVariant", _storage.ProductVariants.Count(x => x.TenantId == tenantId && x.DeletedUtc == null))
            });
        }
    }
}
