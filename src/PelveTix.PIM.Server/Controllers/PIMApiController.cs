/*
 * Exposes a tenant's vendor-to-product data over a Basic Auth HTTP API under api/pim. Both GET
 * actions read the caller's tenant id from the request through BasicAuthHttpContextHelper. They
 * then start from the same query of vendor product variants whose product variant belongs to that
 * tenant, with variant and product loaded. vendorproducts turns each row into a flat
 * VendorProductInformation record, while vendorcategories groups rows by vendor and lists the
 * distinct category ids of each vendor's products.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.API;
using PelveTix.PIM.Core.Data.Entities;
using Microsoft.EntityFrameworkCore;
using PelveTix.Base.Server.Authorization.FiltersAndAttributes;
using PelveTix.Base.Server.Authorization;
using PelveTix.Base.Server.Areas.Admin.WebAppServices;

namespace PelveTix.PIM.Server.Controllers
{

    [Route("api/pim")]
    [ApiExplorerSettings(GroupName = "pim")]
    [ApiController]
    public class PIMApiController: ControllerBase
    {
        private readonly IPIMStorage _storage;
        private readonly ApiBasicAuthTenantClientWebAppService _apiBasicAuthTenantClientWebAppService;

        public PIMApiController(IPIMStorage storage, ApiBasicAuthTenantClientWebAppService apiBasicAuthTenantClientWebAppService)
        {
            _storage = storage;
            _apiBasicAuthTenantClientWebAppService = apiBasicAuthTenantClientWebAppService;
        }

        [BasicAuthRequirementAttribute]
        [HttpGet("vendorproducts")]
        public ActionResult<IEnumerable<VendorProductInformation>> GetAuthVendorProducts()
        {
            string tenantId = BasicAuthHttpContextHelper.GetUserTenantId(HttpContext, _apiBasicAuthTenantClientWebAppService);
            return Ok(GetVendorProductInformation(tenantId));
        }

        [BasicAuthRequirementAttribute]
        [HttpGet("vendorcategories")]
        public ActionResult<IEnumerable<VendorCategories>> GetAuthVendorCategories()
        {
            string tenantId = BasicAuthHttpContextHelper.GetUserTenantId(HttpContext, _apiBasicAuthTenantClientWebAppService);
            return Ok(GetVendorCategoriesByTenantId(tenantId));
        }

        private IEnumerable<VendorProductInformation> GetVendorProductInformation(string tenantId)
        {
            // ToList runs the query here, so the response holds a finished list.
            return GetVendorProductVariantsByTenantId(tenantId)
                .Select(CreateVendorProductInformation)
                .ToList();
        }

        private IEnumerable<VendorCategories> GetVendorCategoriesByTenantId(string tenantId)
        {
            // GetVendorProductVariantsByTenantId returns its query typed as IEnumerable, so this
            // Where, the grouping and the selects run in memory over all of the tenant's loaded
            // rows, not in the database. Nothing is materialized here; the work happens when the
            // result is enumerated for the response. The outer filter drops null category ids and
            // the inner one also drops empty ones. Example: rows (V1,C1), (V1,C1), (V1,C2),
            // (V2,null) give one entry, V1 with C1 and C2, and no V2 entry.
            var result = GetVendorProductVariantsByTenantId(tenantId)
                            .Where(vendorProductVariant => vendorProductVariant.ProductVariant?.Product?.CategoryId != null)
                            .GroupBy(vendorProductVariant => vendorProductVariant.VendorId)
                            .Select(vendorCategoryList => new VendorCategories
                            {
                                VendorId = vendorCategoryList.Key,
                                CategoryIds = vendorCategoryList.Where(vendorProductVariant => !String.IsNullOrEmpty(vendorProductVariant.ProductVariant?.Product?.CategoryId))
                                                                .GroupBy(vendorProductVariant => vendorProductVariant.ProductVariant.Product.CategoryId)
                                                                .Select(vendorProductCategoryIds => vendorProductCategoryIds.Key),

                            });

            return result;
        }

        private IEnumerable<VendorProductVariant> GetVendorProductVariantsByTenantId(string tenantId)
        {
            // Filtering on ProductVariant.TenantId keeps each tenant to its own rows. Include
            // loads the ProductVariant and its Product, so callers can read ProductId and
            // CategoryId without further queries.
            var vendorProductVariants = _storage.VendorProductVariants.Where(vendorProduct => vendorProduct.ProductVariant.TenantId == tenantId)
                                                                        .Include(vendorProductVariant => vendorProductVariant.ProductVariant.Product);
            return vendorProductVariants;
        }

        private VendorProductInformation CreateVendorProductInformation(VendorProductVariant vendorProductVariant)
        {
            // ProductId comes from the loaded variant, and CategoryId is null when the variant has
            // no product.
            return new VendorProductInformation
            {
                VendorId = vendorProductVariant.VendorId,
                ProductVariantId = vendorProductVariant.ProductVariantId,
                ProductId = vendorProductVariant.ProductVariant.ProductId,
                CategoryId = vendorProductVariant.ProductVariant.Product?.CategoryId
            };
        }
    }

}
