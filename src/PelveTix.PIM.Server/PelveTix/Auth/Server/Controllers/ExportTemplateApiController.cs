/*
 * Serves paged sync data for export templates to Basic-Auth API clients. Each catalog route gets
 * the calling client and checks that its customer exists in the client's tenant and is linked to
 * the catalog. It then loads the catalog and checks that the route's template is the one the
 * catalog names for that kind of data; any failed step returns 404. BuildSyncResponseAsync then
 * loads the template within the tenant, picks a data service by the template's entity id and
 * builds a SyncResponse from its items and field specs. The vendors route skips the customer and
 * catalog checks and passes no catalog.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using PelveTix.Base.Core.Data;
using PelveTix.Base.Core.Data.Entities;
using PelveTix.Base.Core.Models.Service;
using PelveTix.Base.Server.Areas.Admin.WebAppServices;
using PelveTix.Base.Server.Authorization;
using PelveTix.Base.Server.Authorization.FiltersAndAttributes;
using PelveTix.Base.Server.Configuration;
using PelveTix.PIM.Core.Configuration;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Models.API;
using PelveTix.PIM.Server.Code.ExportTemplates;
using PelveTix.Shared.Core;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Services.ExportTemplate;
using PelveTix.Shared.Server.Configuration;

namespace PelveTix.Auth.Server.Controllers
{
    /// <summary>
    /// All routes share the api/pim prefix and the pim Swagger group, which matches the document
    /// name that StartupPIMConfigureInstruction registers.
    /// </summary>
    [Route("api/pim")]
    [ApiExplorerSettings(GroupName = "pim")]
    [ApiController]
    public class ExportTemplateApiController : ControllerBase
    {
        private readonly IStorage _storage;
        private readonly IExportTemplateEntityServiceResolver _exportTemplateEntityServiceResolver;
        private readonly ApiBasicAuthTenantClientWebAppService _apiBasicAuthTenantClientWebAppService;
        private readonly IPIMStorage _pimStorage;
        /// <summary>
        /// Serves as both the default and the upper limit for page size; BuildSyncResponseAsync
        /// clamps every request to it.
        /// </summary>
        private const int TakeDefault = 500;

        public ExportTemplateApiController(
            IStorage storage,
            IExportTemplateEntityServiceResolver exportTemplateEntityServiceResolver,
            ApiBasicAuthTenantClientWebAppService apiBasicAuthTenantClientWebAppService,
            IPIMStorage pimStorage)
        {
            this._storage = storage;
            this._exportTemplateEntityServiceResolver = exportTemplateEntityServiceResolver;
            this._apiBasicAuthTenantClientWebAppService = apiBasicAuthTenantClientWebAppService;
            this._pimStorage = pimStorage;
        }

        /// <summary>
        /// Looks up the template only within the caller's tenant and only if it is not
        /// soft-deleted. It returns a task holding null when no such template exists (a null task
        /// made the await throw, a 500), and callers send a 404 for it.
        /// </summary>
        private Task<SyncResponse> BuildSyncResponseAsync(string tenantId, string templateId, string catalogId,
            long latestModifiedTick, int page, int take)
        {
            var template = _storage.ExportTemplates.FirstOrDefault(exportTemplate =>
                exportTemplate.ExportTemplateId == templateId &&
                exportTemplate.DeletedUtc == null &&
                exportTemplate.TenantId == tenantId);

            if (template == null)
            {
                return Task.FromResult<SyncResponse>(null);
            }

            // The template's entity id decides which registered data service reads the items and
            // field specs, so the same method serves every route.
            var exportAPIDataService =
                _exportTemplateEntityServiceResolver.ResolveById(template.EntityId) as IExportAPIDataService;

            // Clamps the page size to 1..500: take 0 or -5 becomes 500, take 120 stays 120, and
            // take 2000 becomes 500.
            int takeToUse = Math.Min((take > 0 ? take : TakeDefault), TakeDefault);
            var items = exportAPIDataService.GetItems(template, catalogId, latestModifiedTick, page, takeToUse);
            // Take echoes the clamped size as a string, so a client asking for 2000 sees that it
            // got 500.
            var response = new SyncResponse()
            {
                HighestResultModifiedTick = items.HighestResultModifiedTick, TotalNumberOfItems = items.TotalNumberOfItems,
                FieldSpec = exportAPIDataService.GetFieldSpecs(template).ToList(), Items = items.Items, Take = takeToUse.ToString()
            };
            return Task.FromResult(response);
        }

        [BasicAuthRequirement]
        [HttpGet("exporttemplate/{templateId}/catalog/{catalogId}/categories")]
        public async Task<ActionResult<SyncResponse>> GetCategoriesAuth([FromRoute] string templateId,
            [FromRoute] string catalogId, [FromQuery] long latestModifiedTick, [FromQuery] int page,
            [FromQuery] int take)
        {
            // Gets the API client for this request from the HTTP context; its TenantId scopes
            // every lookup below, and its EntityId is compared with customer ids.
            BasicAuthTenantClientModel userClient =
                BasicAuthHttpContextHelper.GetUserClient(HttpContext, _apiBasicAuthTenantClientWebAppService);

            // A non-empty message means the customer or its catalog link is missing, and that
            // message becomes the 404 body.
            string returnValue = IsValidUserCustomerClient(userClient, catalogId);
            if (!string.IsNullOrEmpty(returnValue))
            {
                return NotFound(returnValue);
            }

            // Still needed after the link check, since the link query does not filter on deletion
            // and the catalog itself may be soft-deleted.
            Catalog updatingCatalog = GetCatalog(catalogId, userClient.TenantId);
            if (updatingCatalog == null)
            {
                return NotFound();
            }

            // The template must be the catalog's category template, so a valid template id meant
            // for another kind of data still gives 404.
            bool foundMatch = updatingCatalog.CategoryExportTemplateId == templateId;

            if (!foundMatch)
            {
                return NotFound();
            }

            SyncResponse response = await BuildSyncResponseAsync(userClient.TenantId, templateId, catalogId, latestModifiedTick, page, take);
            if (response == null)
            {
                return NotFound();
            }

            return response;
        }

        [BasicAuthRequirement]
        [HttpGet("exporttemplate/{templateId}/catalog/{catalogId}/products")]
        public async Task<ActionResult<SyncResponse>> GetProductsAuth([FromRoute] string templateId,
            [FromRoute] string catalogId, [FromQuery] long latestModifiedTick, [FromQuery] int page,
            [FromQuery] int take)
        {
            BasicAuthTenantClientModel userClient =
                BasicAuthHttpContextHelper.GetUserClient(HttpContext, _apiBasicAuthTenantClientWebAppService);

            string returnValue = IsValidUserCustomerClient(userClient, catalogId);
            if (!string.IsNullOrEmpty(returnValue))
            {
                return NotFound(returnValue);
            }

            Catalog updatingCatalog = GetCatalog(catalogId, userClient.TenantId);
            if (updatingCatalog == null)
            {
                return NotFound();
            }

            // Runs the same checks as the categories route, but against the catalog's product
            // template.
            bool foundMatch = updatingCatalog.ProductExportTemplateId == templateId;

            if (!foundMatch)
            {
                return NotFound();
            }

            SyncResponse response = await BuildSyncResponseAsync(userClient.TenantId, templateId, catalogId, latestModifiedTick, page, take);
            if (response == null)
            {
                return NotFound();
            }

            return response;
        }
        
        [BasicAuthRequirement]
        [HttpGet("exporttemplate/{templateId}/catalog/{catalogId}/productvariants")]
        public async Task<ActionResult<SyncResponse>> GetProductVariantsAuth([FromRoute] string templateId,
            [FromRoute] string catalogId, [FromQuery] long latestModifiedTick, [FromQuery] int page,
            [FromQuery] int take)
        {
            BasicAuthTenantClientModel userClient =
                BasicAuthHttpContextHelper.GetUserClient(HttpContext, _apiBasicAuthTenantClientWebAppService);

            string returnValue = IsValidUserCustomerClient(userClient, catalogId);
            if (!string.IsNullOrEmpty(returnValue))
            {
                return NotFound(returnValue);
            }

            Catalog updatingCatalog = GetCatalog(catalogId, userClient.TenantId);
            if (updatingCatalog == null)
            {
                return NotFound();
            }

            // Variants are matched against the catalog's plain ExportTemplateId field rather than
            // a variant-specific one.
            bool foundMatch = updatingCatalog.ExportTemplateId == templateId;

            if (!foundMatch)
            {
                return NotFound();
            }

            SyncResponse response = await BuildSyncResponseAsync(userClient.TenantId, templateId, catalogId, latestModifiedTick, page, take);
            if (response == null)
            {
                return NotFound();
            }

            return response;
        }
        
        [BasicAuthRequirement]
        [HttpGet("exporttemplate/{templateId}/vendors")]
        public async Task<ActionResult<SyncResponse>> GetVendorsAuth([FromRoute] string templateId,
            [FromQuery] long latestModifiedTick, [FromQuery] int page,
            [FromQuery] int take)
        {
            BasicAuthTenantClientModel userClient =
                BasicAuthHttpContextHelper.GetUserClient(HttpContext, _apiBasicAuthTenantClientWebAppService);
            // The customer and catalog checks are skipped here; the template is still looked up
            // only in the client's tenant, and catalogId reaches the data service as null.
            SyncResponse response = await BuildSyncResponseAsync(userClient.TenantId, templateId, null, latestModifiedTick, page, take);
            if (response == null)
            {
                return NotFound();
            }

            return response;
        }
        
        /// <summary>
        /// Returns null for an unknown id, for another tenant's catalog or for a soft-deleted one.
        /// </summary>
        private Catalog GetCatalog(string catalogId, string tenantId)
        {
            return _pimStorage.Catalogs.FirstOrDefault(catalog =>
                catalog.CatalogId == catalogId && catalog.TenantId == tenantId && catalog.DeletedUtc == null);
        }
        
        /// <summary>
        /// Returns null when valid and an error message otherwise, which is why callers test the
        /// result with IsNullOrEmpty rather than as a boolean.
        /// </summary>
        private string IsValidUserCustomerClient(BasicAuthTenantClientModel userClient, string catalogId)
        {
            string result = "UserClient validation failed!";
            string customerIdComparable = userClient.EntityId;
            string tenantIdComparable = userClient.TenantId;

            if (!_pimStorage.Customers.Any(x =>
                    x.CustomerId == customerIdComparable && x.TenantId == tenantIdComparable && x.DeletedUtc == null))
            {
                return result + " Customer not found";
            }

            // Checks the customer-catalog link within the tenant; unlike the customer query, it
            // does not filter on DeletedUtc.
            if (!_pimStorage.CustomerCatalogs.Any(x => x.CustomerId == customerIdComparable && x.CatalogId == catalogId && x.TenantId == tenantIdComparable))
            {
                return result + " Custom Catalog not found";
            }

            return null;
        }
    }
}
